/*
 * Drives the adventure map from a gamepad by treating the tile under the centre of the screen as
 * the cursor. Each tick, UpdateCurrentTile raycasts from the viewport centre, picks a hover tile
 * and a destination tile, and pushes them to the grid, cursor, highlight and tooltip managers.
 * HandleFaceButtons then reads the face buttons and acts on those tiles. The south button runs a
 * small hold state machine kept in _pathOnHold across ticks: a press and hold places a route, and
 * a release either moves the commander or waits for a second press to confirm. The gamestate enter
 * and exit overrides toggle _showTooltips, which UpdateCurrentTile checks before showing a tile
 * tooltip.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.Adventure.Map;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Profiling;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Adventure
{
	public class GamepadHumanAdventureController : AbstractHumanAdventureController
	{
		[Inject]
		private readonly IObjectRaycaster _objectRaycaster;

		[Inject]
		private IAdventureTooltipManager _tooltipManager;

		[Inject]
		private readonly IClientSettings _clientSettings;

		/// <summary>
		/// Hover tile from the last tick on which it changed; Point hands it out as a Vector2, so
		/// readers of Point get whole tile coordinates.
		/// </summary>
		private Vector2Int _currentHoverTile;
		public override Vector2 Point => _currentHoverTile;

		/// <summary>
		/// Progress of one south-button press, kept between ticks because press, hold and release
		/// arrive on different ticks.
		/// </summary>
		private struct PathOnHold
		{
			public PathOnHoldState state;
			/// <summary>
			/// Hover tile at the moment of the press; a hold that moves off it becomes
			/// HeldChangedTile.
			/// </summary>
			public Vector2Int pressedOnTile;
			/// <summary>
			/// Destination left waiting by a first release; a new press keeps AwaitConfirm only
			/// while the destination still equals it.
			/// </summary>
			public Vector2Int awaitConfirmTile;
			/// <summary>
			/// Set by a press handled under screen input and cleared on the next release or
			/// input-level change, so each press yields at most one release action and a release
			/// without a matching press does nothing.
			/// </summary>
			public bool isValidConfirmKey;
		}

		private enum PathOnHoldState
		{
			None,
			/// <summary>
			/// Pressed, and the hover tile has not left pressedOnTile.
			/// </summary>
			HeldSameTile,
			/// <summary>
			/// The hover tile moved during the hold; with AutoPathOnRelease this makes the release
			/// start the move.
			/// </summary>
			HeldChangedTile,
			/// <summary>
			/// A release placed the route and now waits for a second press and release on the same
			/// destination.
			/// </summary>
			AwaitConfirm,
			/// <summary>
			/// The release does nothing; set by fast-forward and by the east button.
			/// </summary>
			DontPathOnUp,
		}

		private PathOnHold _pathOnHold;
		
		/// <summary>
		/// Only the state overrides below change it, and it starts false, so no tile tooltip
		/// appears until a commander is selected or a menu closes.
		/// </summary>
		private bool _showTooltips;

		[Inject]
		public GamepadHumanAdventureController() { }

		public override void Initialize()
		{
			base.Initialize();

			// Every IsKeyDown, IsKeyHeld and IsKeyUp call below passes this controller as the
			// poller.
			_inputManager.RegisterAsButtonPoller(this);
		}

		protected override void OnTick()
		{
			// Runs before the buttons, so their handlers act on this tick's hover and destination
			// tiles.
			UpdateCurrentTile();

			HandleFaceButtons();
		}

		private void UpdateCurrentTile()
		{
			// Re-resolves the aim only when the centre tile changes, or when the selected
			// commander still stands on the same tile (the hover commander equals the selection),
			// so route targets follow a moving commander; otherwise the tick ends early and
			// cursor, grid and tooltip stay as they were.
			var newHoverTile = GetTileAtScreenCenter(out var trueTile);
			var hasCommandersSelected = false;
			if (newHoverTile == _currentHoverTile)
			{
				// Looks up the commander on the previous hover tile for the local team in control;
				// with no team in control the id -1 is passed.
				var oldHoverCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl?.Id ?? -1, _currentHoverTile);
				var selectedCommander = _selectionHandler.SelectedCommander;

				if (selectedCommander != null && selectedCommander == oldHoverCommander)
				{
					hasCommandersSelected = true;
				}
				else
				{
					return;
				}
			}
			
			_currentHoverTile = newHoverTile;
			
			var connectedTiles = GetConnectedTiles(_currentHoverTile);
			// Defaults to the first connected tile, or the hover tile when none are returned.
			_currentDestinationTile = connectedTiles.Length > 0 ? connectedTiles[0] : _currentHoverTile;
			
			var shouldForceSelectTile = false;
			// With a selected commander, the connected tile that TryGetShortestPathToPoints
			// returns replaces the default, and the cursor is told to force-select it; if no path
			// is found, the default stays and shouldForceSelectTile stays false.
			if (connectedTiles.Length > 0 && _selectionHandler.SelectedCommander != null)
			{
				if(_facade.Level.TryGetShortestPathToPoints(_facade.Teams.LocalTeamInControl?.Id ?? -1, _selectionHandler.SelectedCommander.Position, connectedTiles, out var bestValidTile, out _))
				{
					shouldForceSelectTile = true;
					_currentDestinationTile = bestValidTile;
				}
			}

			// When the aim stays on the selected commander's own tile, the destination becomes the
			// terrain tile rather than the object-raycast tile, overriding the path choice above.
			if (hasCommandersSelected)
			{
				_currentDestinationTile = trueTile;
			}
			
			_gridManager.SetCurrentTile(_currentDestinationTile, false);
			_cursorManager.SetCurrentTile(_currentDestinationTile, _currentHoverTile, shouldForceSelectTile);
			_highlightManager.SetCurrentTile(_currentHoverTile, false, shouldForceSelectTile);

			// The tooltip follows the hover tile, not the destination, and is only refreshed here
			// when the tile changes, which is why the state overrides hide it directly.
			if (CanUseScreenInput && _showTooltips &&
			    _inputManager.CurrentInputLevel == InputLevel.DEFAULT)
			{
				_tooltipManager.ShowStaticTooltipForTile(_currentHoverTile);
			}
			else
			{
				_tooltipManager.HideTileTooltip();
			}
		}

		private void HandleFaceButtons()
		{
			var southDown = _inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureSouthButton);
			var southUp = false;
			// Leaving the DEFAULT input level counts as a release, so opening a menu mid-hold ends
			// the press; clearing isValidConfirmKey makes this fire only once.
			if (_inputManager.IsKeyUp(this, InputActions.Gamepad.AdventureSouthButton) ||
			    _inputManager.CurrentInputLevel != InputLevel.DEFAULT)
			{
				southUp = _pathOnHold.isValidConfirmKey;
				_pathOnHold.isValidConfirmKey = false;
			}


			// While a commander is moving, a press fast-forwards it, and DontPathOnUp stops the
			// matching release from placing or confirming a route.
			if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish && southDown)
			{
				FastForwardCommander();
				_pathOnHold.state = PathOnHoldState.DontPathOnUp;
			}
			else if (CanUseScreenInput)
			{
				if (southDown)
				{
					_pathOnHold.isValidConfirmKey = true;

					// A press keeps AwaitConfirm only while the destination still equals the
					// waiting tile. Example: a release left AwaitConfirm on (4,7); pressing again
					// with destination (4,7) keeps it, so the release confirms, while destination
					// (5,7) restarts at HeldSameTile.
					if (_pathOnHold.state != PathOnHoldState.AwaitConfirm ||
					    _pathOnHold.awaitConfirmTile != _currentDestinationTile)
					{
						_pathOnHold.state = PathOnHoldState.HeldSameTile;
					}
					
					_pathOnHold.pressedOnTile = _currentHoverTile;
					HandleSouthButtonDown();
				}

				if (_inputManager.IsKeyHeld(this, InputActions.Gamepad.AdventureSouthButton))
				{
					//if held, but tile changed
					if (_pathOnHold.isValidConfirmKey)
					{
						if (_currentHoverTile != _pathOnHold.pressedOnTile)
						{
							// A DontPathOnUp set by the east button mid-hold survives moving the
							// cursor.
							if (_pathOnHold.state != PathOnHoldState.DontPathOnUp)
							{
								_pathOnHold.state = PathOnHoldState.HeldChangedTile;
							}
						}
						
						HandleSouthButtonHeld();
					}
				}

				// The release handler returns the state for the next press; every path except
				// waiting for confirmation resets it to None.
				if (southUp)
				{
					HandleSouthButtonUp(out var nextState);
					_pathOnHold.state = nextState;
				}

				if (_inputManager.IsKeyUp(this, InputActions.Gamepad.AdventureWestButton))
				{
					HandleWestButtonUp();
				}

				// East cancels the stored route and marks the current press so its release does
				// nothing.
				if (_inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureEastButton))
				{
					_pathOnHold.state = PathOnHoldState.DontPathOnUp;
					HandleEastButtonDown();
				}

				if (_inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureNorthButton))
				{
					HandleNorthButtonDown();
				}
			}
		}

		private void HandleWestButtonUp()
		{
			// Selects whatever is at the screen centre; when nothing there can be selected, the
			// ground click effect plays at the screen centre instead.
			var tilePos = GetTileAtScreenCenter();

			if (!TrySelectAt(tilePos))
			{
				PlayClickOnGroundSpecialEffect(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
			}
		}
		
		private void HandleEastButtonDown()
		{
			// Comparing with == true treats having no selected commander as nothing to clear.
			if (_selectionHandler.SelectedCommander?.Destination.HasDestination == true)
			{
				ClearDestination();
			}
		}
		
		private void HandleSouthButtonDown()
		{
			// Only shows the gamepad tutorial; routes are handled by the held and release
			// handlers.
			_tutorialManager.ShowTutorial(TutorialType.HumanAdventureGamepady, false);
		}
		
		private void HandleSouthButtonHeld()
		{
			// Called on every held tick, but does nothing unless the press is in a Held state, so
			// AwaitConfirm and DontPathOnUp presses place nothing.
			var state = _pathOnHold.state;
			if (state != PathOnHoldState.HeldSameTile &&
			    state != PathOnHoldState.HeldChangedTile)
			{
				return;
			}

			if (_stateMachine.CurrentStateType == State.SelectedCommander)
			{
				var selectedCommander = _selectionHandler.SelectedCommander;
				// Returns once the route already ends at this tile, so a still hold does not
				// re-place it each tick; dragging to another tile re-places the route there.
				if (selectedCommander.Destination.HasDestination &&
				    selectedCommander.Destination.Destination == _currentDestinationTile)
				{
					return;
				}

				if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
				{
					return;
				}

				// Classifies the target the same way the release handler does: a commander, an
				// interaction point or plain ground decides _reason and _newState.
				var dest = _currentDestinationTile;
				_reason = MovementReason.Explore;
				_interactDestination = dest;
				
				var validElevationDifference =
					_facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination);
				_newState = State.NothingSelected;

				var commanderAtDest = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination);

				if (commanderAtDest != null)
				{
					MarkInteractionStateWithCommander(commanderAtDest, validElevationDifference);
				}
				else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination))
				{
					_reason = MovementReason.Interact;
					_cameraController.MoveToIncludePosition(_converter.PointToWorld(_interactDestination.ToInt2()));
					_newState = validElevationDifference ? State.InteractWithMapEntity : State.MoveToInteractWithMapEntity;
				}
				else
				{
					_reason = MovementReason.Explore;
					_newState = State.CommanderMoveToPoint;
				}
				// A GetFog result of zero blocks placing, and the route is only set when
				// PointsInPath reports a valid path.
				var destHasFog = _fogRenderer.GetFog(_currentDestinationTile.x, _currentDestinationTile.y) == 0;

				var commanderPos = _selectionHandler.SelectedCommander.Position;
				var pathNodes = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControl.Id, commanderPos, dest);
				if (!destHasFog && pathNodes.GetIsValid())
				{
					_soundManager.PostEvent("Adventure_Movement_PlaceDestination");
					_selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
					_pathManager.SetState(AdventurePathManager.State.SelectedCommander);
					OnDestinationSet.SafeInvoke(_selectionHandler.SelectedCommander.Id);
				}
			}
		}

		private void HandleSouthButtonUp(out PathOnHoldState nextState)
		{
			// Every early return leaves None, so a denied or ignored release clears the hold
			// state.
			nextState = PathOnHoldState.None;
			if (_pathOnHold.state == PathOnHoldState.DontPathOnUp)
			{
				return;
			}

			if (_game.isOnline && _game.isHosting)
			{
				if (_facade.Teams.IsCurrentLocal)
				{
					_tutorialManager.ShowTutorial(TutorialType.HumanTurnBasedActions, false);
				}
			}

			var teamInteractionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id);

			// A denied release plays a sound and raises OnDeniedMove without touching the route.
			if (teamInteractionState == TeamInteractionState.SimTurnLocked)
			{
				_soundManager.PostEvent("Adventure_WielderCannotMove_SimTurnsLocked");

				OnDeniedMove.SafeInvoke(DeniedMoveReason.SimTurnsLocked);
				return;
			}

			if (teamInteractionState == TeamInteractionState.NotYourTurn)
			{
				_soundManager.PostEvent("Adventure_WielderCannotMove_NotYourTurn");
				OnDeniedMove.SafeInvoke(DeniedMoveReason.NotYourTurn);
				return;
			}

			if (_stateMachine.CurrentStateType == State.SelectedCommander)
			{
				if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
				{
					return;
				}

				var dest = _currentDestinationTile;
				_reason = MovementReason.Explore;
				_interactDestination = dest;
				
				var validElevationDifference =
					_facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination);
				_newState = State.NothingSelected;

				var commanderAtDest = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination);

				if (commanderAtDest != null)
				{
					MarkInteractionStateWithCommander(commanderAtDest, validElevationDifference);
				}
				else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination))
				{
					_reason = MovementReason.Interact;
					_cameraController.MoveToIncludePosition(_converter.PointToWorld(_interactDestination.ToInt2()));
					_newState = validElevationDifference ? State.InteractWithMapEntity : State.MoveToInteractWithMapEntity;
				}
				else
				{
					_reason = MovementReason.Explore;
					_newState = State.CommanderMoveToPoint;
				}

				var selectedCommander = _selectionHandler.SelectedCommander;
				// The route already ends at this tile, so the release either moves or waits.
				// Example: press and release on one tile without dragging; the hold placed the
				// route and the state is HeldSameTile, so nextState becomes AwaitConfirm, and the
				// next press and release there calls ChangeState. With AutoPathOnRelease, a drag
				// to a new tile leaves HeldChangedTile, so the first release moves.
				if (selectedCommander.Destination.HasDestination &&
				    selectedCommander.Destination.Destination == _currentDestinationTile)
				{
					var movementActionTaken = _clientSettings.Gamepad.AutoPathOnRelease &&
					                          _pathOnHold.state != PathOnHoldState.HeldSameTile;

					if (_pathOnHold.state == PathOnHoldState.AwaitConfirm || movementActionTaken)
					{
						_stateMachine.ChangeState(_newState);
					}
					else
					{
						_pathOnHold.awaitConfirmTile = _currentDestinationTile;
						nextState = PathOnHoldState.AwaitConfirm;
					}
				}
				else
				{
					// Reached when the hold did not place a route on this tile; places it with the
					// same fog and path checks as the held handler, without moving.
					var destHasFog = _fogRenderer.GetFog(_currentDestinationTile.x, _currentDestinationTile.y) == 0;

					var commanderPos = _selectionHandler.SelectedCommander.Position;
					var pathNodes = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControl.Id, commanderPos, dest);
					if (!destHasFog && pathNodes.GetIsValid())
					{
						_soundManager.PostEvent("Adventure_Movement_PlaceDestination");
						_selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
						_pathManager.SetState(AdventurePathManager.State.SelectedCommander);
						OnDestinationSet.SafeInvoke(_selectionHandler.SelectedCommander.Id);
					}
				}
			}
		}
		
		private void HandleNorthButtonDown()
		{
			// North acts only for a selected commander in its Default internal state.
			if (_stateMachine.CurrentStateType != State.SelectedCommander)
			{
				return;
			}
			
			if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
			{
				return;
			}

			if (!GetCommanderOrEntityAtPoint(_currentDestinationTile, out var commander, out var mapEntity))
			{
				PlayClickOnGroundSpecialEffect(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
				return;
			}
			
			// On a town or settlement, selecting the next buildable build site comes first; if
			// none is selected, a commander on that tile can still be offered a troop trade.
			if (mapEntity?.Category == MapEntityCategory.Town || mapEntity?.Category == MapEntityCategory.Settlement)
			{
				if (AdventureHotkeys.TrySelectNextBuildableBuildSite(_facade, _selectionHandler, mapEntity.Id))
				{
					return;
				}
			}
			
			// A trade needs a different commander, so aiming at the selected commander's own tile
			// does nothing.
			if (commander != null && commander != _selectionHandler.SelectedCommander)
			{
				_interactDestination = _currentDestinationTile;
				var validElevationDifference =
					_facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination);
				MarkTradeTroopsWithCommander(commander, validElevationDifference);
				_stateMachine.ChangeState(_newState);
			}
		}
		
		private bool GetCommanderOrEntityAtPoint(Vector2Int tilePos, out ICommanderState commander, out IMapEntity mapEntity)
		{
			// Both lookups use the id of the local team in control.
			var teamInControlId = _facade.Teams.LocalTeamInControl.Id;
			commander = _facade.Commanders.GetAtPoint(teamInControlId, tilePos);
			mapEntity = _facade.MapEntities.GetAt(teamInControlId, tilePos);

			return commander != null || mapEntity != null;
		}

		private bool TrySelectAt(Vector2Int tilePos)
		{
			if (!GetCommanderOrEntityAtPoint(tilePos, out var commander, out var mapEntity))
			{
				return false;
			}

			// A commander wins over a map entity on the same tile; one that is already selected or
			// can't be selected falls through to the entity, then to false.
			if (commander != null && commander != _selectionHandler.SelectedCommander && _selectionHandler.CanSelect(commander))
			{
				_selectionHandler.Select(commander, Client.Gamestate.SelectionSource.World);
				return true;
			}

			if (mapEntity != null && mapEntity != _selectionHandler.SelectedMapEntity && _selectionHandler.CanSelect(mapEntity))
			{
				_selectionHandler.Select(mapEntity, Client.Gamestate.SelectionSource.World);
				return true;
			}
				
			return false;
		}

		private Vector2Int GetTileAtScreenCenter(out Vector2Int trueTile)
		{
			// The object raycast wins and terrain is the fallback; trueTile is always the terrain
			// result, holding INVALID_TILE_POS coordinates when the terrain ray misses, and the
			// returned tile holds them too when both rays miss.
			var ray = _camera.GetBrainCamera().ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
			var raycastedTile = _objectRaycaster.RaycastPoint(ray, _converter, out var raycastedData)
				? raycastedData
				: INVALID_TILE_POS;

			var terrainRaycastTile = _converter.Raycast(ray, out var int2Tile, out _) ? int2Tile : new Unity.Mathematics.int2(INVALID_TILE_POS.x, INVALID_TILE_POS.y);
			trueTile = terrainRaycastTile.ToVector2Int();
			return raycastedTile != INVALID_TILE_POS ? raycastedTile : terrainRaycastTile.ToVector2Int();
		}
		
		private Vector2Int GetTileAtScreenCenter()
		{
			// Same lookup without the terrain tile, used by the west button.
			var ray = _camera.GetBrainCamera().ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
			var raycastedTile = _objectRaycaster.RaycastPoint(ray, _converter, out var raycastedData)
				? raycastedData
				: INVALID_TILE_POS;

			var terrainRaycastTile = _converter.Raycast(ray, out var int2Tile, out _) ? int2Tile : new Unity.Mathematics.int2(INVALID_TILE_POS.x, INVALID_TILE_POS.y);
			return raycastedTile != INVALID_TILE_POS ? raycastedTile : terrainRaycastTile.ToVector2Int();
		}

		
		//---- Gamestate transition overrides
		
		protected override void HandleNothingSelectedEnter()
		{
			base.HandleNothingSelectedEnter();
			// Hidden directly because UpdateCurrentTile only revisits the tooltip when the hover
			// tile changes.
			_tooltipManager.HideTileTooltip();
		}
		
		protected override void HandleSelectedCommanderEnter()
		{
			base.HandleSelectedCommanderEnter();
			// Tooltips return on the next hover-tile change, not at once.
			_showTooltips = true;
		}
		
		protected override void HandleSelectedMapEntityEnter()
		{
			base.HandleSelectedMapEntityEnter();
			_tooltipManager.HideTileTooltip();
			_showTooltips = false;
		}
		
		protected override void HandleWaitForCommanderToFinishEnter()
		{
			base.HandleWaitForCommanderToFinishEnter();
			_tooltipManager.HideTileTooltip();
			_showTooltips = false;
		}
		
		/// <summary>
		/// A finished or skipped move clears the stored route once the commander stands on its
		/// destination; a move that stops short keeps it, as on the mouse controller.
		/// </summary>
		protected override void HandleWaitForCommanderToFinishExit()
		{
			base.HandleWaitForCommanderToFinishExit();
			if (_selectionHandler.SelectedCommander.Position == _selectionHandler.SelectedCommander.Destination.Destination)
			{
				ClearDestination();
			}
		}

		
		protected override void HandleMenuSystemOpenEnter()
		{
			base.HandleMenuSystemOpenEnter();
			_tooltipManager.HideTileTooltip();
			_showTooltips = false;
		}
		
		protected override void HandleMenuSystemOpenExit()
		{
			base.HandleMenuSystemOpenExit();
			// Re-enabled whatever state was active before the menu opened.
			_showTooltips = true;
		}
		
		protected override void HandleWaitingForTurnEnter()
		{
			base.HandleWaitingForTurnEnter();
			_tooltipManager.HideTileTooltip();
			_showTooltips = false;
		}
	}
}
