/*
 * Turns mouse input into adventure-map actions for the human controller. Each tick it finds the
 * tile under the cursor and picks a destination from that tile's connected tiles, using a path
 * target from the selected commander when a path exists. It then passes the result to the grid,
 * cursor and highlight managers. A left click selects a commander or map entity under the cursor.
 * Releasing the right button plans a move for the selected commander, and it works on the
 * CurrentDestinationTile stored by the last tick. That release chooses the controller's next state
 * and movement reason, then sets a destination or reports a denied move.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.View;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class MouseKeyboardHumanAdventureControllerModule : HumanAdventureController.AbstractInputModule
    {
        /// <summary>
        /// The value both tile lookups return when their raycasts hit nothing.
        /// </summary>
        private static readonly Vector2Int INVALID_TILE_POS = HumanAdventureController.INVALID_TILE_POS;

        [Inject] private readonly IObjectRaycaster _objectRaycaster;

        /// <summary>
        /// The tile the last hover update processed. UpdateCurrentTile compares against it to skip
        /// unchanged ticks.
        /// </summary>
        private Vector2Int _currentHoverTile;

        [Inject]
        public MouseKeyboardHumanAdventureControllerModule()
        {
        }

        public override void SetActive(bool active)
        {
        }

        public override void OnTick()
        {
            UpdateCurrentTile();
        }

        private void UpdateCurrentTile()
        {
            // While panning, over UI or outside the game window, no update runs, so the previous
            // hover and destination tiles stay in place.
            if (_inputManager.Screen.Primary.IsPanning || _inputManager.Screen.Primary.IsOverUI ||
                !_inputManager.Screen.Primary.IsOverGameWindow) return;

            Vector2Int pos = GetTileAtMousePos();
            Vector2Int newCurrentTile = Vector2Int.zero;
            // An unchanged tile normally ends the tick. The exception is when the selected
            // commander of the local team stands on that tile and the terrain-only raycast gives a
            // different tile. Then the terrain tile is kept as an override, and because the hover
            // tile does not change, this recomputation repeats every tick in that situation.
            if (pos == _currentHoverTile)
            {
                var commander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl?.Id ?? -1,
                    _currentHoverTile);
                if (commander != null && _selectionHandler.SelectedCommander == commander)
                {
                    Vector2Int truePos = GetTrueTile();
                    if (pos != truePos)
                    {
                        newCurrentTile = GetTrueTile();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            _currentHoverTile = pos;

            using (CollectionPool<List<Vector2Int>, Vector2Int>.Get(out var list))
            {
                // The list comes from a pool and goes back when the using block ends, so it must
                // not be kept after this block.
                Controller.GetConnectedTiles(_currentHoverTile, list);
                // The first connected tile, or the hovered tile when there is none.
                Controller.CurrentDestinationTile = list.Count > 0 ? list[0] : _currentHoverTile;

                bool isPathable = false;
                bool isOverUI = _inputManager.Screen.Primary.IsOverUI;
                if (!isOverUI && _selectionHandler.SelectedCommander != null)
                {
                    // The search starts at the selected commander's position and accepts any tile
                    // in the list. Its end point replaces the destination, and without a path the
                    // earlier choice stays and isPathable stays false.
                    if (_facade.Level.TryGetShortestPathToPoints(_facade.Teams.LocalTeamInControl?.Id ?? -1,
                            _selectionHandler.SelectedCommander.Position, list, out Vector2Int destination, out _))
                    {
                        isPathable = true;
                        Controller.CurrentDestinationTile = destination;
                    }
                }

                // Vector2Int.zero means no override. A terrain-tile override replaces both the
                // first connected tile and any path destination.
                if (newCurrentTile != Vector2Int.zero)
                {
                    Controller.CurrentDestinationTile = newCurrentTile;
                }

                // The grid gets the destination and the highlight gets the raw hover tile; the
                // cursor gets both.
                _gridManager.SetCurrentTile(Controller.CurrentDestinationTile, isOverUI);
                _cursorManager.SetCurrentTile(Controller.CurrentDestinationTile, _currentHoverTile, isPathable);
                _highlightManager.SetCurrentTile(_currentHoverTile, isOverUI, isPathable);
            }
        }

        public override void HandlePrimaryInputStart()
        {
            base.HandlePrimaryInputStart();

            if (Controller.CanUseScreenInput && !_inputManager.Screen.Primary.IsOverUI &&
                _inputManager.CurrentInputLevel == InputLevel.Default)
            {
                _tutorialManager.ShowTutorial(TutorialType.AdventureRightClickTip);
            }
        }

        public override void HandlePrimaryInputClick()
        {
            base.HandlePrimaryInputClick();

            if (!Controller.CanUseScreenInput) return;

            // A left click first cancels the selected commander's planned route, even when it then
            // selects something else or hits the ground.
            if (_selectionHandler.SelectedCommander != null && _selectionHandler.SelectedCommander.Destination.HasDestination)
            {
                Controller.ClearDestination();
            }

            // Each lookup casts its own ray at the current pointer position.
            ICommanderState newCommander = GetCommanderAtMousePos();
            IMapEntity newMapEntity = GetMapEntityAtMousePos();

            // A commander wins over a map entity. A hit that is already selected, or that
            // CanSelect rejects, falls through to the next case.
            if (newCommander != null && newCommander != _selectionHandler.SelectedCommander &&
                _selectionHandler.CanSelect(newCommander))
            {
                _selectionHandler.Select(newCommander, Gamestate.SelectionSource.World);
                return;
            }

            if (newMapEntity != null && newMapEntity != _selectionHandler.SelectedMapEntity &&
                _selectionHandler.CanSelect(newMapEntity))
            {
                _selectionHandler.Select(newMapEntity, Gamestate.SelectionSource.World);
                return;
            }

            // The ground effect plays only when nothing was hit. A hit that could not be selected
            // produces nothing.
            if (newCommander == null && newMapEntity == null)
            {
                Controller.PlayClickOnGroundSpecialEffect();
            }
        }

        public override void HandleSecondaryInputStart()
        {
            base.HandleSecondaryInputStart();
            if (Controller.CanUseScreenInput)
            {
                _tutorialManager.ShowTutorial(TutorialType.AdventureRightClickTip);
            }
        }

        public override void HandleSecondaryInputEnded()
        {
            base.HandleSecondaryInputEnded();

            // Releasing the right button is the move command, and it is ignored over UI or while
            // the menu system is open.
            if (_inputManager.Screen.Primary.IsOverUI || Controller.StateMachine.CurrentStateType == HumanAdventureController.State.MenuSystemOpen)
            {
                return;
            }

            if (_game.isOnline && _game.isHosting && _facade.Teams.IsCurrentLocal)
            {
                _tutorialManager.ShowTutorial(TutorialType.CameraAdventureChallengeHotKeyTip);
            }

            // This makes sure players cannot navigate the actual game with right click when it's not their turn.
            if (_facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId) ==
                TeamInteractionState.NotYourTurn)
            {
                _soundManager.PostEvent("Adventure_WielderCannotMove_NotYourTurn");
                Controller.OnDeniedMove.SafeInvoke(DeniedMoveReason.NotYourTurn);
                return;
            }

            if (Controller.StateMachine.CurrentStateType == HumanAdventureController.State.WaitForCommanderToFinish)
            {
                Controller.FastForwardSelectedCommander(true);
                return;
            }

            if (Controller.StateMachine.CurrentStateType == HumanAdventureController.State.SelectedCommander)
            {
                // Moves are only planned while the selected commander's internal state is Default.
                if (_selectionHandler.SelectedCommander.InternalState !=
                    SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
                    return;

                // The tile from the last hover update serves as the interaction target and,
                // further down, as the pathing target.
                Vector2Int tileNotDestination = Controller.CurrentDestinationTile;

                Controller.Reason = HumanAdventureController.MovementReason.Explore;
                Controller.InteractDestination = tileNotDestination;

                bool neighbourDifference = _facade.Level.AreNeighboursWithValidElevationDifference(
                    _selectionHandler.SelectedCommander.Position, Controller.InteractDestination);

                // NothingSelected is only the default. A commander at the destination goes to
                // MarkInteractionStateWithCommander only when the fog reading at its position is
                // exactly 255. A free interaction point leads either to a move toward the map
                // entity or to the too-high-elevation state, depending on neighbourDifference.
                // Anything else, including a commander under another fog reading, is a plain move
                // to the point.
                Controller.NewState = HumanAdventureController.State.NothingSelected;

                ICommanderState entity =
                    _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, Controller.InteractDestination);
                if (entity != null && _fogRenderer.GetFog(entity.Position.x, entity.Position.y) == 255)
                {
                    Controller.MarkInteractionStateWithCommander(entity, neighbourDifference);
                }
                else if (entity == null && _facade.MapEntities.IsInteractionPoint(
                             _facade.Teams.LocalTeamInControlId, Controller.InteractDestination))
                {
                    Controller.Reason = HumanAdventureController.MovementReason.Interact;
                    _cameraController.MoveToIncludePosition(
                        _converter.PointToWorld(Controller.InteractDestination.ToInt2()), false);
                    Controller.NewState =
                        neighbourDifference
                            ? HumanAdventureController.State.CommanderMovingToMapEntityInteractablePoint
                            : HumanAdventureController.State.MoveTooHighElevationCommanderNearMapEntity;
                }
                else
                {
                    Controller.Reason = HumanAdventureController.MovementReason.Explore;
                    Controller.NewState = HumanAdventureController.State.CommanderMoveToPoint;
                }

                ICommanderState commander = _selectionHandler.SelectedCommander;
                // Right-clicking the commander's current destination again skips the fog and path
                // checks. It switches the state machine straight to the state chosen above, so a
                // second click on the same tile acts instead of re-planning.
                if (commander.Destination.HasDestination &&
                    commander.Destination.Destination == Controller.CurrentDestinationTile)
                {
                    // Set destination again.
                    Controller.StateMachine.ChangeState(Controller.NewState);
                    return;
                }

                // A fog reading of 0 counts as fog and is reported as Unexplored, which takes
                // priority over NoPath when both apply.
                bool hasFog = _fogRenderer.GetFog(Controller.CurrentDestinationTile.x,
                                  Controller.CurrentDestinationTile.y) == 0;
                Vector2Int pos = _selectionHandler.SelectedCommander.Position;
                bool canBePathedTo = _facade.Level
                    .PointsInPath(_facade.Teams.LocalTeamInControlId, pos, tileNotDestination).GetIsValid();
                // The destination is stored, the path manager is switched and OnDestinationSet is
                // raised only when the tile is both free of fog and reachable.
                if (!hasFog && canBePathedTo)
                {
                    _soundManager.PostEvent("Adventure_Movement_PlaceDestination");
                    _selectionHandler.SelectedCommander.Destination.Set(Controller.CurrentDestinationTile);
                    _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
                    Controller.OnDestinationSet.SafeInvoke(_selectionHandler.SelectedCommander.Id);
                }
                else if (hasFog)
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    Controller.OnDeniedMove.SafeInvoke(DeniedMoveReason.Unexplored);
                }
                else if (!canBePathedTo)
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    Controller.OnDeniedMove.SafeInvoke(DeniedMoveReason.NoPath);
                }
            }
        }

        public override Vector2 GetCurrentMapPoint()
        {
            // Returns the hover tile as a Vector2. It is only refreshed by UpdateCurrentTile.
            return _currentHoverTile;
        }

        private Vector2Int GetTileAtMousePos()
        {
            // The object raycast is tried first. The terrain raycast runs only on a miss, and
            // INVALID_TILE_POS is returned when both miss.
            Ray ray = _camera.GetBrainCamera().ScreenPointToRay(_inputManager.Screen.Primary.Position);

            Vector2Int pos = _objectRaycaster.RaycastPoint(ray, _converter, out Vector2Int hitPoint)
                ? hitPoint
                : INVALID_TILE_POS;

            if (pos != INVALID_TILE_POS) return pos;

            if (!_converter.Raycast(
                    _camera.GetBrainCamera().ScreenPointToRay(new Vector3(
                        _inputManager.Screen.Primary.Position.x,
                        _inputManager.Screen.Primary.Position.y, 0f)), out int2 hit, out var _)) hit = new(INVALID_TILE_POS.x, INVALID_TILE_POS.y);
            pos = hit.ToVector2Int();
            return pos;
        }

        private Vector2Int GetTrueTile()
        {
            // Terrain-only lookup that ignores objects; UpdateCurrentTile compares its result with
            // the object-first tile.
            if (!_converter.Raycast(
                    _camera.GetBrainCamera().ScreenPointToRay(new Vector3(
                        _inputManager.Screen.Primary.Position.x,
                        _inputManager.Screen.Primary.Position.y, 0f)), out int2 hit, out var _)) hit = new(INVALID_TILE_POS.x, INVALID_TILE_POS.y);

            return hit.ToVector2Int();
        }

        private ICommanderState GetCommanderAtMousePos()
        {
            Vector2Int pos = GetTileAtMousePos();
            // An invalid tile skips the lookup and returns null, which HandlePrimaryInputClick
            // treats as nothing hit.
            return pos != INVALID_TILE_POS ? _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, pos) : null;
        }

        private IMapEntity GetMapEntityAtMousePos()
        {
            Vector2Int pos = GetTileAtMousePos();
            return pos != INVALID_TILE_POS
                ? _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, pos)
                : null;
        }
    }
}
