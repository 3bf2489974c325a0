/*
 * Turns mouse position and clicks into adventure-map actions for a PC player. Each tick,
 * UpdateCurrentTile resolves the tile under the cursor and picks a destination tile: the
 * path-search result among the connected tiles, or the bare ground tile when the cursor is over
 * the selected commander's own tile. It passes that tile to the grid, cursor and highlight
 * managers. A primary click selects a commander or map entity under the cursor, or plays a ground
 * effect. Releasing the secondary button checks turn and lock state, then fast-forwards a moving
 * commander or orders the selected commander using the _currentDestinationTile left by the last
 * hover update.
 */
using UnityEngine;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Client.Adventure
{
    public class PCHumanAdventureController : AbstractHumanAdventureController
    {
        [Zenject.Inject] private readonly View.IObjectRaycaster _objectRaycaster;

        /// <summary>
        /// Last tile resolved under the cursor. It is exposed as Point through the implicit
        /// Vector2Int to Vector2 conversion, and it lets UpdateCurrentTile skip work when the
        /// cursor stays on the same tile.
        /// </summary>
        private Vector2Int _currentHoverTile;
        public override Vector2 Point => _currentHoverTile;

        [Zenject.Inject]
        public PCHumanAdventureController()
        {
        }

        protected override void OnTick()
        {
            UpdateCurrentTile();
        }

        private void UpdateCurrentTile()
        {
            // While panning, while the camera moves, over UI or outside the game window, nothing
            // is updated, so hover and destination keep their previous values.
            if (_inputManager.Screen.Primary.IsPanning|| _cameraController.IsMoving || _inputManager.Screen.Primary.IsOverUI || !_inputManager.Screen.Primary.IsOverGameWindow)
            {
                return;
            }

            Vector2Int posUnderCursor = GetTileAtMousePos();

            // Vector2Int.zero marks "no ground-tile override" and is checked again before the
            // managers are updated.
            Vector2Int trueTile = Vector2Int.zero;

            // An unchanged tile normally needs no work. The exception is when the local team's
            // selected commander stands on it and the plain ground ray lands on another tile.
            // Example: the object ray maps the commander's model to (5,5) but the ground under the
            // cursor is (5,6); trueTile becomes (5,6) and is used as the destination.
            if (posUnderCursor == _currentHoverTile)
            {
                // A team id of -1 is passed when no local team is in control.
                var standingCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl?.Id ?? -1, _currentHoverTile);
                if (standingCommander != null && _selectionHandler.SelectedCommander == standingCommander)
                {
                    Vector2Int truePosUnderCursor = GetTrueTile();
                    if (posUnderCursor != truePosUnderCursor)
                    {
                        trueTile = GetTrueTile();
                    }
                }
                else
                {
                    return;
                }
            }

            _currentHoverTile = posUnderCursor;

            Vector2Int[] tileNeighbours = GetConnectedTiles(_currentHoverTile);
            // Default destination is the first connected tile (the hovered tile when there is none);
            // it stays so when there is no selected commander or no path is found.
            _currentDestinationTile = tileNeighbours.Length > 0 ? tileNeighbours[0] : _currentHoverTile;
            var destinationIsPath = false;
            var isOverUi = _inputManager.Screen.Primary.IsOverUI;

            // Without connected tiles or a selected commander, the default destination set above
            // is kept and destinationIsPath stays false.
            if (tileNeighbours.Length > 0 && !isOverUi && _selectionHandler.SelectedCommander != null)
            {
                if (_facade.Level.TryGetShortestPathToPoints(_facade.Teams.LocalTeamInControl?.Id ?? -1, _selectionHandler.SelectedCommander.Position,
                        tileNeighbours, out Vector2Int newDestination, out _))
                {
                    destinationIsPath = true;
                    _currentDestinationTile = newDestination;
                }
            }

            // The ground-tile override takes priority over the path-search result.
            if (trueTile != Vector2Int.zero)
            {
                _currentDestinationTile = trueTile;
            }

            // The grid and cursor receive the destination tile; the highlight receives the raw
            // hovered tile.
            _gridManager.SetCurrentTile(_currentDestinationTile, isOverUi);
            _cursorManager.SetCurrentTile(_currentDestinationTile, _currentHoverTile, destinationIsPath);
            _highlightManager.SetCurrentTile(_currentHoverTile, isOverUi, destinationIsPath);
        }

        protected override void HandlePrimaryInputStart()
        {
            base.HandlePrimaryInputStart();
            // The click-tile tutorial is only offered at the base input level and when the pointer
            // is not over UI.
            if (CanUseScreenInput && !_inputManager.Screen.Primary.IsOverUI && _inputManager.CurrentInputLevel == Client.InputManagement.InputLevel.Level0)
            {
                _tutorialManager.ShowTutorial(TutorialType.WorldMapClickTile);
            }

        }

        protected override void HandlePrimaryInputClick()
        {
            base.HandlePrimaryInputClick();

            if (!CanUseScreenInput) return;

            // Any world click first clears the selected commander's queued destination, even when
            // the click goes on to select something else.
            if (_selectionHandler.SelectedCommander != null && _selectionHandler.SelectedCommander.Destination.HasDestination)
            {
                ClearDestination();
            }
            
            var commanderState = GetCommanderAtMousePos();
            var mapEntity = GetMapEntityAtMousePos();
            
            // A commander is tried before a map entity. Clicking the one already selected falls
            // through to the entity check.
            if (commanderState != null && commanderState != _selectionHandler.SelectedCommander &&
                _selectionHandler.CanSelect(commanderState))
            {
                _selectionHandler.Select(commanderState, SelectionSource.World);
                return;
            }
            
            if (mapEntity != null && mapEntity != _selectionHandler.SelectedMapEntity &&
                _selectionHandler.CanSelect(mapEntity))
            {
                _selectionHandler.Select(mapEntity, SelectionSource.World);
                return;
            }

            // The ground effect only plays when nothing is under the cursor. Clicking an
            // unselectable or already-selected entity does nothing further.
            if (commanderState == null && mapEntity == null)
            {
                PlayClickOnGroundSpecialEffect();
            }
        }

        protected override void HandleSecondaryInputStart()
        {
            base.HandleSecondaryInputStart();
            if (CanUseScreenInput)
            {
                _tutorialManager.ShowTutorial(TutorialType.WorldMapClickTile);
            }
        }

        protected override void HandleSecondaryInputEnded()
        {
            base.HandleSecondaryInputEnded();

            if (_inputManager.Screen.Primary.IsOverUI || _stateMachine.CurrentStateType == State.MenuSystemOpen)
            {
                return;
            }

            // This only shows a tutorial and does not stop the handling below.
            if ( _game.isOnline && _game.isHosting && _facade.Teams.IsCurrentLocal)
            {
                _tutorialManager.ShowTutorial(TutorialType.NetworkingSimTurns);
            }

            var teamState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id);
            // Lock and turn checks come before any state-based handling, so a locked team can
            // neither fast-forward nor give orders.
            if (teamState == Common.Gamestate.Facade.TeamInteractionState.SimTurnLocked)
            {
                _soundManager.PostEvent("Adventure_WielderCannotMove_SimTurnsLocked");
                OnDeniedMove?.SafeInvoke(DeniedMoveReason.SimTurnsLocked);
            }
            else if (teamState == Common.Gamestate.Facade.TeamInteractionState.NotYourTurn)
            {
                _soundManager.PostEvent("Adventure_WielderCannotMove_NotYourTurn");
                OnDeniedMove?.SafeInvoke(DeniedMoveReason.NotYourTurn);
            }
            else if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish)
            {
                // Releasing while a commander is still moving speeds up its movement instead of
                // giving a new order.
                FastForwardCommander();
            }
            else if (_stateMachine.CurrentStateType == State.SelectedCommander)
            {
                // Orders are accepted only while the commander is in its Default internal state.
                if (_selectionHandler.SelectedCommander.InternalState !=
                    SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
                {
                    return;
                }

                var destination = _currentDestinationTile;
                _reason = MovementReason.Explore;
                _interactDestination = destination;
                // Whether the target is adjacent with an allowed elevation step decides between
                // interacting from here and walking there first.
                var isNeighbour = _facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination);

                // This is a fallback; the branches below choose the follow-up state for a
                // commander, an interaction point or plain movement.
                _newState = State.NothingSelected;

                var otherCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination);
                if (otherCommander != null)
                {
                    MarkInteractionStateWithCommander(otherCommander, isNeighbour);
                }
                else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination))
                {
                    _reason = MovementReason.Interact;
                    _cameraController.MoveToIncludePosition(_converter.PointToWorld(_interactDestination.ToInt2()));
                    _newState = isNeighbour
                        ? State.CommanderInteractWithSpecialTileNeighbour
                        : State.CommanderInteractWithMapEntityOnNonNeighbourTile;
                }
                else
                {
                    _reason = MovementReason.Explore;
                    _newState = State.CommanderMoveToPoint;
                }
                var commander = _selectionHandler.SelectedCommander;
                
                //It's a "move to point" command that's already queued
                if (commander.Destination.HasDestination && commander.Destination.Destination == _currentDestinationTile)
                {
                    // A second release on the already-queued destination commits the chosen state
                    // rather than placing the destination again.
                    _stateMachine.ChangeState(_newState);
                    return;
                }

                // A fog value of 0 counts as unexplored.
                var tileIsUnexplored = _fogRenderer.GetFog(_currentDestinationTile.x, _currentDestinationTile.y) == 0;
                var destIsPath = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControl.Id, _selectionHandler.SelectedCommander.Position, destination).GetIsValid();
                // On a first release the destination is only placed and its path shown; the state
                // change waits for a repeat release on the same tile, as in the branch above.
                if (!tileIsUnexplored && destIsPath)
                {
                    _soundManager.PostEvent("Adventure_Movement_PlaceDestination");
                    _selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
                    _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
                    OnDestinationSet?.SafeInvoke(_selectionHandler.SelectedCommander.Id);
                }
                else if (tileIsUnexplored)
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    OnDeniedMove?.SafeInvoke(DeniedMoveReason.Unexplored);
                }
                else if (!destIsPath)
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    OnDeniedMove?.SafeInvoke(DeniedMoveReason.NoPath);
                }
            }
        }

        /// <summary>
        /// Tries an object raycast first, so clicking a model maps to its tile. It falls back to
        /// the ground raycast through _converter and returns INVALID_TILE_POS when both miss.
        /// </summary>
        private Vector2Int GetTileAtMousePos()
        {
            var worldRay = _camera.GetBrainCamera().ScreenPointToRay(_inputManager.Screen.Primary.Position);
            var result = _objectRaycaster.RaycastPoint(worldRay, _converter, out Vector2Int offset) ? offset : INVALID_TILE_POS;

            if (result != INVALID_TILE_POS)
            {
                return result;
            }

            if (!_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(_inputManager.Screen.Primary.Position.x, _inputManager.Screen.Primary.Position.y, 0f)), out var point,
                    out _))
            {
                point = new(INVALID_TILE_POS.x, INVALID_TILE_POS.y);
            }

            result = point.ToVector2Int();
            return result;
        }

        /// <summary>
        /// Uses only the ground raycast and ignores objects, so it can differ from
        /// GetTileAtMousePos when a model covers another tile.
        /// </summary>
        private Vector2Int GetTrueTile()
        {
            if (!_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(_inputManager.Screen.Primary.Position.x, _inputManager.Screen.Primary.Position.y, 0f)), out var point,
                    out _))
            {
                point = new(INVALID_TILE_POS.x, INVALID_TILE_POS.y);
            }

            return point.ToVector2Int();
        }

        /// <summary>
        /// Returns null when the cursor is on no valid tile.
        /// </summary>
        private Common.Gamestate.ICommanderState GetCommanderAtMousePos()
        {
            Vector2Int tilePos = GetTileAtMousePos();
            if (tilePos != INVALID_TILE_POS)
                return _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, tilePos);

            return null;
        }

        /// <summary>
        /// Returns null when the cursor is on no valid tile, otherwise whatever entity the local
        /// team sees on that tile.
        /// </summary>
        private IMapEntity GetMapEntityAtMousePos()
        {
            Vector2Int tilePos = GetTileAtMousePos();
            if (tilePos != INVALID_TILE_POS)
                return _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControl.Id, tilePos);

            return null;
        }
    }
}
