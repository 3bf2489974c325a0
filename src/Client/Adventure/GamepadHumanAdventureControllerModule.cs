/*
 * Drives the adventure map from a gamepad, with touch on the screen's primary pointer as a second
 * input path. Each tick it resolves the tile under the screen centre into a hover snapshot and a
 * destination tile, may snap the camera onto a nearby entity or commander after a short stick pan,
 * and turns face-button presses into selection, destination placement and movement. The south
 * button runs through a small hold state (PathOnHold): a press records the hovered tile, holding
 * places a destination, and releasing either places one, waits for a second confirming press, or
 * starts movement. A tap on the hovered tile acts like a south release, a tap elsewhere moves the
 * camera, and a hold selects. SetActive(true) must run before ticking so polling registration and
 * pointer events are in place.
 */
using System;
using JetBrains.Annotations;
using Fennelia.Utilities;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Gamepad input module for HumanAdventureController; Controller, _inputManager, _facade,
    /// _selectionHandler, _camera, _converter and the other managers used here are not declared in
    /// this class and come from the abstract base.
    /// </summary>
    public class GamepadHumanAdventureControllerModule : HumanAdventureController.AbstractInputModule
    {
        /// <summary>
        /// Local alias of the controller's "no tile" sentinel, used both as a return value and in
        /// comparisons.
        /// </summary>
        private static readonly Vector2Int INVALID_TILE_POS = HumanAdventureController.INVALID_TILE_POS;

        [Inject]
        private readonly IObjectRaycaster _objectRaycaster;

        [Inject]
        private Map.IAdventureTooltipManager _tooltipManager;

        [Inject]
        private readonly IClientSettings _clientSettings;

        [Inject]
        private readonly AdventureGamepadSettings _settings;

        [Inject]
        private readonly IAdventureMapEntityViewManager _mapEntityViewManager;

        /// <summary>
        /// Snapshot of the hovered tile; it is rebuilt only when the screen-centre tile changes or
        /// the controller is in a blocking state.
        /// </summary>
        public GamepadHoverState HoverState => _hoverState;

        /// <summary>
        /// A struct held by value in a field, so every update below writes straight into this field
        /// through _pathOnHold.x.
        /// </summary>
        private PathOnHold _pathOnHold;

        [Inject]
        public GamepadHumanAdventureControllerModule() { }

        /// <summary>
        /// _cameraPanTimer counts seconds the camera stick is deflected, _cameraPanDuration keeps
        /// the length of the last finished pan, and _cameraPanGraceTimeTimer counts down after the
        /// stick is released until the snap decision is made.
        /// </summary>
        private float _cameraPanTimer,
            _cameraPanGraceTimeTimer,
            _cameraPanDuration;

        private GamepadHoverState _hoverState;
        /// <summary>
        /// The last snap targets are skipped by the next snap, so repeated snaps move on to another
        /// target; both are overwritten after every snap attempt, with null when nothing was hit.
        /// </summary>
        private IMapEntity _lastSnappedToEntity;
        private ICommanderState _lastSnappedToWielder;

        /// <summary>
        /// Set by a tap on the hovered tile and read by HandleFaceButtons as a south release;
        /// OnTick clears it at its end so one tap counts only once.
        /// </summary>
        private bool _touchedScreenCenterTileThisFrame;

        /// <summary>
        /// Activation registers this module for button polling at the Normal input level and
        /// subscribes to pointer hold and end; deactivation removes the same handlers and wipes all
        /// per-session aim and hover state.
        /// </summary>
        public override void SetActive(bool active)
        {
            if (active)
            {
                _showTooltips = true;
                _inputManager.RegisterAsButtonPoller(this, InputLevel.Normal);
                _inputManager.Screen.Primary.OnHold += HandlePrimaryInputHold;
                _inputManager.Screen.Primary.OnEnd += HandlePrimaryInputEnd;
            }
            else
            {
                // Zeroing the timers stops a pending grace period from firing a snap after
                // reactivation.
                _cameraPanTimer = _cameraPanGraceTimeTimer = 0f;
                // A default hover state makes the next UpdateCurrentTile rebuild, unless the
                // centre tile equals the default Tile value.
                _hoverState = default;
                _lastSnappedToEntity = null;
                _lastSnappedToWielder = null;
                _showTooltips = false;
                _tooltipManager.HideTileTooltip();
                _inputManager.Unregister(this);
                _inputManager.Screen.Primary.OnHold -= HandlePrimaryInputHold;
                _inputManager.Screen.Primary.OnEnd -= HandlePrimaryInputEnd;
            }
        }

        public override void OnTick()
        {
            // Order matters: the hover and destination tiles are refreshed first so auto-aim and
            // the button handlers read this frame's values.
            UpdateCurrentTile();
            UpdateAutoAim();
            HandleFaceButtons();

            _touchedScreenCenterTileThisFrame = false;
        }

        /// <summary>
        /// Computes the hovered tile, its destination tile and reachability, then pushes them to
        /// the grid, cursor, highlight and tooltip. All of this is skipped while the centre tile is
        /// unchanged, so the visuals are updated only on change.
        /// </summary>
        private void UpdateCurrentTile()
        {
            // While a commander is moving or a menu is open, the hover becomes the invalid tile;
            // the first tick after that then sees a different tile and does a full rebuild.
            if (Controller.StateMachine.CurrentStateType is HumanAdventureController.State.WaitForCommanderToFinish or HumanAdventureController.State.MenuSystemOpen)
            {
                _hoverState = new GamepadHoverState { Tile = INVALID_TILE_POS };
                return;
            }

            // Passing true tries the object raycaster first, so aiming at an entity's model picks
            // that entity's tile over the terrain beneath it.
            Vector2Int tilePos = GetTileAtScreenCenter(true);

            if (tilePos == _hoverState.Tile) return;

            // The pooled list goes back to the pool when this scope ends, so nothing keeps a
            // reference to interactionPoints past this method.
            using var _ = ListPool<Vector2Int>.Get(out var interactionPoints);

            // Fills interactionPoints for tilePos and outputs the map entity and commander found
            // for it; the list drives the destination choice below.
            Controller.GetConnectedTiles(
                tilePos,
                interactionPoints,
                out var mapEntity,
                out var commander
            );

            // Starts as the first connected tile (the hovered tile when there is none). It is
            // replaced by the tile the shortest path reaches when a commander is selected and any
            // point is reachable.
            Controller.CurrentDestinationTile = interactionPoints.Count > 0 ? interactionPoints[0] : tilePos;

            // Stays false when no commander is selected or no interaction point has a path.
            bool destinationReachable = false;

            if (_selectionHandler.SelectedCommander != null)
            {
                // Team id -1 stands in when no local team is in control. With points A and B where
                // only B has a path, or B is the shorter path, B becomes the destination tile.
                if (_facade.Level.TryGetShortestPathToPoints(
                        _facade.Teams.LocalTeamInControl?.Id ?? -1,
                        _selectionHandler.SelectedCommander.Position,
                        interactionPoints,
                        out var selectedInteractionPoint,
                        out var _
                    ))
                {
                    destinationReachable = true;
                    Controller.CurrentDestinationTile = selectedInteractionPoint;
                }
            }

            // The fog value is read for the hovered tile, not for the destination, and kept raw in
            // the hover state.
            byte fog = _fogRenderer.GetFog(
                tilePos.x,
                tilePos.y
            );

            // A map entity is kept only when it can be hovered, while a commander is kept
            // unconditionally; auto-aim relies on this filtering.
            _hoverState = new GamepadHoverState
            {
                Tile = tilePos,
                MapEntity = mapEntity?.CanHover() == true ? mapEntity : null,
                Commander = commander,
                DestinationReachable = destinationReachable,
                FogMode = fog
            };

            // The grid gets the destination, the highlight gets the hovered tile, and the cursor
            // gets both plus reachability so it can tell them apart.
            _gridManager.SetCurrentTile(Controller.CurrentDestinationTile, false);
            _cursorManager.SetCurrentTile(Controller.CurrentDestinationTile, tilePos, destinationReachable);
            _highlightManager.SetCurrentTile(tilePos, false, destinationReachable);

            // The tooltip shows only when screen input is usable, a state hook has enabled
            // tooltips, and no higher input level such as a menu has taken input.
            if (Controller.CanUseScreenInput
                && _showTooltips
                && _inputManager.CurrentInputLevel == InputLevel.Normal)
                _tooltipManager.ShowStaticTooltipForTile(tilePos);
            else
                _tooltipManager.HideTileTooltip();
        }

        /// <summary>
        /// Reads all four face buttons once per tick and updates the south-button hold state before
        /// dispatching to the handlers below.
        /// </summary>
        private void HandleFaceButtons()
        {
            bool south = _inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureSouthButton);
            bool southUp = false;

            // A release counts when the button goes up, when the input level leaves Normal, or
            // when a tap hit the hovered tile. It fires only if a press was recorded, and clearing
            // the flag makes each press yield at most one release.
            if (_inputManager.IsKeyUp(this, InputActions.Gamepad.AdventureSouthButton)
                || _inputManager.CurrentInputLevel != InputLevel.Normal
                || _touchedScreenCenterTileThisFrame)
            {
                southUp = _pathOnHold.isValidConfirmKey || _touchedScreenCenterTileThisFrame;
                _pathOnHold.isValidConfirmKey = false;
            }

            // While the selected commander is moving, a south press or a new touch fast-forwards
            // it and centres the camera on its destination. DontPathOnUp stops the matching
            // release from placing a path.
            bool camGestureHappening = Controller.StateMachine.CurrentStateType == HumanAdventureController.State.WaitForCommanderToFinish;

            if (camGestureHappening && (south || _inputManager.Screen.Primary.BecameActiveThisFrame))
            {
                var commander = _selectionHandler.SelectedCommander;
                Controller.FastForwardCommander(commander, true);
                var worldPos = _converter.PointToWorld(commander.Destination.Destination.ToInt2()).ToVector3();
                _cameraController.MoveToPosition(worldPos);
                _pathOnHold.state = PathOnHoldState.DontPathOnUp;
                return;
            }

            // Past this point, presses made while screen input is blocked are ignored entirely, so
            // isValidConfirmKey stays false for them.
            if (!Controller.CanUseScreenInput)
                return;

            // A press restarts the hold as HeldSameTile unless the module awaits confirmation on
            // this same destination tile; in that case AwaitConfirm is kept so the release commits
            // the move.
            if (south)
            {
                _pathOnHold.isValidConfirmKey = true;
                if (_pathOnHold.state != PathOnHoldState.AwaitConfirm || _pathOnHold.awaitConfirmTile != Controller.CurrentDestinationTile)
                    _pathOnHold.state = PathOnHoldState.HeldSameTile;
                _pathOnHold.pressedOnTile = _hoverState.Tile;
                HandleSouthButtonDown();
            }

            // Hold logic runs only for a press this module recorded; isValidConfirmKey is cleared
            // by the release branch above.
            if (_inputManager.IsKeyHeld(this, InputActions.Gamepad.AdventureSouthButton) && _pathOnHold.isValidConfirmKey)
            {
                // Only switch to HeldChangedTile if the button is still held; if it was just released, we may need to move.
                if (_hoverState.Tile != _pathOnHold.pressedOnTile && _pathOnHold.state != PathOnHoldState.DontPathOnUp)
                    _pathOnHold.state = PathOnHoldState.HeldChangedTile;
                HandleSouthButtonHeld();
            }

            // The release handler returns the next state, which replaces the hold state; most
            // releases reset it to None.
            if (southUp)
            {
                HandleSouthButtonUp(out var nextState);
                _pathOnHold.state = nextState;
            }

            // West acts on release: it selects a commander or entity at the screen centre, and
            // otherwise plays the ground-click effect at the screen centre.
            if (_inputManager.IsKeyUp(this, InputActions.Gamepad.AdventureWestButton))
            {
                HandleWestButtonUp();
            }

            // East cancels any pending south-release pathing before it recentres or clears.
            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureEastButton))
            {
                _pathOnHold.state = PathOnHoldState.DontPathOnUp;
                HandleEastButtonDown();
            }

            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.AdventureNorthButton))
                HandleNorthButtonDown();
        }

        /// <summary>
        /// Uses the object raycaster, so pointing at an entity model selects that entity.
        /// </summary>
        private void HandleWestButtonUp()
        {
            Vector2Int tile = GetTileAtScreenCenter(true);

            if (!TrySelectAt(tile))
                Controller.PlayClickOnGroundSpecialEffect(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        }

        /// <summary>
        /// East cycles the view: with no destination it centres on the commander; with a
        /// destination elsewhere it centres on that destination; with the destination under the
        /// screen centre it clears it. Two presses therefore first show the destination and then
        /// drop it.
        /// </summary>
        private void HandleEastButtonDown()
        {
            ICommanderState commander = _selectionHandler.SelectedCommander;

            if (commander == null)
                return;

            if (commander.Destination.HasDestination)
            {
                // If it's not the Destination we set by our hovering, then snap camera onto
                // the actual Destination; otherwise clear it.
                Vector2Int hoverTile = GetTileAtScreenCenter(false);
                // GetTileAtScreenCenter(false) skips the object raycaster, so the comparison uses
                // the terrain tile under the centre, not an entity's tile.
                if (commander.Destination.Destination != hoverTile)
                {
                    var worldPos = _converter.PointToWorld(commander.Destination.Destination.ToInt2()).ToVector3();
                    _cameraController.MoveToPosition(worldPos);
                }
                else
                {
                    Controller.ClearDestination();
                }
            }
            else
            {
                _cameraController.MoveToPosition(_converter.PointToWorld(commander.Position.ToInt2()).ToVector3());
            }
        }

        /// <summary>
        /// Pressing south only triggers a tutorial; movement decisions happen on hold and release.
        /// </summary>
        private void HandleSouthButtonDown()
        {
            _tutorialManager.ShowTutorial(TutorialType.AdventureSelectNewTerritoryWarning);
        }

        /// <summary>
        /// While south is held, places a destination on the current destination tile without
        /// starting movement. It also fills Controller.Reason, InteractDestination and NewState,
        /// which a later release commits through ChangeState(NewState). If the destination is
        /// already there it returns early, so holding still does not reset it every frame.
        /// </summary>
        private void HandleSouthButtonHeld()
        {
            // Only the two hold states place paths; AwaitConfirm, DontPathOnUp and None skip this.
            if (_pathOnHold.state != PathOnHoldState.HeldChangedTile && _pathOnHold.state != PathOnHoldState.HeldSameTile)
                return;
            if (Controller.StateMachine.CurrentStateType != HumanAdventureController.State.SelectedCommander)
                return;
            var commander = _selectionHandler.SelectedCommander;
            if (commander.Destination.HasDestination && commander.Destination.Destination == Controller.CurrentDestinationTile)
                return; // See HandleSouthButtonUp below.
            // A commander that is not in its default internal state gets no new destination.
            if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
                return;

            Vector2Int interactDest = Controller.CurrentDestinationTile;

            Controller.Reason = HumanAdventureController.MovementReason.Explore;
            Controller.InteractDestination = interactDest;

            // Neighbouring tiles with an allowed elevation step decide between interacting at once
            // and approaching first.
            bool inRangeOfWielder = _facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, Controller.InteractDestination);
            // Baseline state; the branches below can replace it.
            Controller.NewState = HumanAdventureController.State.NothingSelected;

            ICommanderState otherCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, Controller.InteractDestination);

            if (otherCommander != null)
                Controller.MarkInteractionStateWithCommander(otherCommander, inRangeOfWielder);
            else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControlId, Controller.InteractDestination))
            {
                Controller.Reason = HumanAdventureController.MovementReason.Interact;
                _cameraController.MoveToIncludePosition(_converter.PointToWorld(Controller.InteractDestination.ToInt2()).ToVector3(), false);
                Controller.NewState = inRangeOfWielder ? HumanAdventureController.State.LocalCommanderInteractMapEntity : HumanAdventureController.State.LocalCommanderApproachInteractMapEntity;
            }
            else
            {
                Controller.Reason = HumanAdventureController.MovementReason.Explore;
                Controller.NewState = HumanAdventureController.State.CommanderMoveToPoint;
            }

            // A fog value of 0 counts as unexplored; unlike a release, a hold over such a tile
            // gives no denial feedback.
            bool isFog = _fogRenderer.GetFog(Controller.CurrentDestinationTile.x, Controller.CurrentDestinationTile.y) == 0;

            var start = _selectionHandler.SelectedCommander.Position;
            // The path runs from the commander's current position to the interaction tile, and a
            // destination is placed only if it is valid.
            PathNode[] path = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControlId, start, interactDest);

            // Set new destination!
            if (!isFog && path.GetIsValid())
            {
                _soundManager.PostEvent("Adventure_Movement_PlaceDestination");
                _selectionHandler.SelectedCommander.Destination.Set(Controller.CurrentDestinationTile);
                _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
                Controller.OnDestinationSet?.Invoke(_selectionHandler.SelectedCommander.Id);
            }
        }

        /// <summary>
        /// Decides what a south release does: place a destination, ask for confirmation, start
        /// movement, or deny. Worked case with auto-path off: press and hold on tile T places T,
        /// and the release returns AwaitConfirm with awaitConfirmTile T. A second press on T keeps
        /// AwaitConfirm, and its release calls ChangeState and the commander moves. If the stick
        /// moved to tile U while held and auto-path is on, the first release moves at once.
        /// </summary>
        private void HandleSouthButtonUp(out PathOnHoldState nextState)
        {
            // None is the default, so every return below resets the hold state unless AwaitConfirm
            // is chosen.
            nextState = PathOnHoldState.None;

            // Releases after a fast-forward or an East press do nothing.
            if (_pathOnHold.state == PathOnHoldState.DontPathOnUp)
                return;

            if (_game.isOnline && _game.isHosting && _facade.Teams.IsCurrentLocal)
                _tutorialManager.ShowTutorial(TutorialType.HostMultiplayerEnterOthersTurn);

            // Outside the local team's turn the release only plays a denial sound and raises
            // OnDeniedMove.
            if (_facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId) == TeamInteractionState.NotYourTurn)
            {
                _soundManager.PostEvent("Adventure_WielderCannotMove_NotYourTurn");
                Controller.OnDeniedMove?.Invoke(DeniedMoveReason.NotYourTurn);
                return;
            }

            if (Controller.StateMachine.CurrentStateType != HumanAdventureController.State.SelectedCommander)
                return;
            if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
                return;

            Vector2Int interactDest = Controller.CurrentDestinationTile;

            Controller.Reason = HumanAdventureController.MovementReason.Explore;
            Controller.InteractDestination = interactDest;

            bool inRangeOfWielder = _facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, Controller.InteractDestination);
            // Same classification as HandleSouthButtonHeld; the NewState set here is what
            // ChangeState runs below.
            Controller.NewState = HumanAdventureController.State.NothingSelected;

            ICommanderState otherCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, Controller.InteractDestination);

            if (otherCommander != null)
                Controller.MarkInteractionStateWithCommander(otherCommander, inRangeOfWielder);
            else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControlId, Controller.InteractDestination))
            {
                Controller.Reason = HumanAdventureController.MovementReason.Interact;
                _cameraController.MoveToIncludePosition(_converter.PointToWorld(Controller.InteractDestination.ToInt2()).ToVector3(), false);
                Controller.NewState = inRangeOfWielder ? HumanAdventureController.State.LocalCommanderInteractMapEntity : HumanAdventureController.State.LocalCommanderApproachInteractMapEntity;
            }
            else
            {
                Controller.Reason = HumanAdventureController.MovementReason.Explore;
                Controller.NewState = HumanAdventureController.State.CommanderMoveToPoint;
            }

            ICommanderState commander = _selectionHandler.SelectedCommander;

            // If we're at the current CurrentDestinationTile, then we're ready move.
            // Otherwise, we set the next destination to the CurrentDestinationTile again and requires another press.
            bool actuallyAtCurrentDestination;

            // The destination already sits on the current destination tile, so this release either
            // commits the move or asks for confirmation.
            if (commander.Destination.HasDestination && commander.Destination.Destination == Controller.CurrentDestinationTile)
            {
                // && binds tighter than ||, so this is touch OR (auto-path-on-release AND the
                // hover moved during the hold).
                actuallyAtCurrentDestination =
                    _touchedScreenCenterTileThisFrame ||               // Touch on the hovered tile -> re-commit to move.
                    _clientSettings.Gamepad.AutoPathOnRelease &&        // Auto path on release is enabled...
                    (_pathOnHold.state != PathOnHoldState.HeldSameTile); // ... and it was held on different tiles.

                if (_pathOnHold.state == PathOnHoldState.AwaitConfirm || actuallyAtCurrentDestination)
                    Controller.StateMachine.ChangeState(Controller.NewState);
                else
                {
                    // Remembered so the next press on the same tile keeps AwaitConfirm in
                    // HandleFaceButtons.
                    _pathOnHold.awaitConfirmTile = Controller.CurrentDestinationTile;
                    nextState = PathOnHoldState.AwaitConfirm;
                }
            }
            else
            {
                // No matching destination yet: place one if the tile is explored and reachable,
                // otherwise report Unexplored (fog value 0) or NoPath.
                bool isFog = _fogRenderer.GetFog(Controller.CurrentDestinationTile.x, Controller.CurrentDestinationTile.y) == 0;

                var start = _selectionHandler.SelectedCommander.Position;
                var path = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControlId, start, interactDest);

                // Set new destination!
                if (!isFog && path.GetIsValid())
                {
                    _soundManager.PostEvent("Adventure_Movement_PlaceDestination");
                    _selectionHandler.SelectedCommander.Destination.Set(Controller.CurrentDestinationTile);
                    _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
                    Controller.OnDestinationSet?.Invoke(_selectionHandler.SelectedCommander.Id);
                }
                else if (isFog)
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    Controller.OnDeniedMove?.Invoke(DeniedMoveReason.Unexplored);
                }
                else
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                    Controller.OnDeniedMove?.Invoke(DeniedMoveReason.NoPath);
                }
            }
        }

        /// <summary>
        /// North acts on the current destination tile for an idle selected commander: on a town or
        /// settlement it tries to select the next buildable build site, and on another commander it
        /// enters troop trading. An empty tile plays the ground effect; an entity of another
        /// category and no other commander does nothing.
        /// </summary>
        private void HandleNorthButtonDown()
        {
            if (Controller.StateMachine.CurrentStateType != HumanAdventureController.State.SelectedCommander)
                return;
            if (_selectionHandler.SelectedCommander.InternalState != SongsOfConquest.Common.Gamestate.Commander.CommanderInternalState.Default)
                return;

            if (!GetCommanderOrEntityAtPoint(Controller.CurrentDestinationTile, out var commander, out var mapEntity))
            {
                Controller.PlayClickOnGroundSpecialEffect(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
                return;
            }

            MapEntityCategory? category = mapEntity?.Category;
            // The pattern test binds before &&, so the build-site selection runs only for towns
            // and settlements; if it fails, control falls through to the commander check.
            if (category is MapEntityCategory.Town or MapEntityCategory.Settlement
                && AdventureHotkeys.TrySelectNextBuildableBuildSite(_facade, _selectionHandler, mapEntity.Id))
                return;

            if (commander != null && commander != _selectionHandler.SelectedCommander)
            {
                Controller.InteractDestination = Controller.CurrentDestinationTile;
                bool inRangeOfWielder = _facade.Level.AreNeighboursWithValidElevationDifference(
                    _selectionHandler.SelectedCommander.Position,
                    Controller.InteractDestination
                );
                // MarkTradeTroopsWithCommander is expected to set NewState, which the next line
                // enters.
                Controller.MarkTradeTroopsWithCommander(commander, inRangeOfWielder);
                Controller.StateMachine.ChangeState(Controller.NewState);
            }
        }

        /// <summary>
        /// South-button hold bookkeeping; it lives across ticks in _pathOnHold.
        /// </summary>
        [UsedImplicitly]
        private struct PathOnHold
        {
            public PathOnHoldState state;
            /// <summary>
            /// Hovered tile at the press; a different hovered tile during the hold switches the
            /// state to HeldChangedTile.
            /// </summary>
            public Vector2Int pressedOnTile;
            /// <summary>
            /// Destination tile whose confirmation is pending; a press on another tile restarts the
            /// hold.
            /// </summary>
            public Vector2Int awaitConfirmTile;
            /// <summary>
            /// True from a recorded press until its release is handled.
            /// </summary>
            public bool isValidConfirmKey;
        }

        private enum PathOnHoldState
        {
            /// <summary>
            /// Idle, and the state after most releases.
            /// </summary>
            None,
            /// <summary>
            /// Held with the hover still on the pressed tile; with auto-path on, the release then
            /// only asks for confirmation.
            /// </summary>
            HeldSameTile,
            /// <summary>
            /// Held after the hover left the pressed tile; with auto-path on, the release moves at
            /// once.
            /// </summary>
            HeldChangedTile,
            /// <summary>
            /// A destination was placed and the next press-and-release on the same tile starts
            /// movement.
            /// </summary>
            AwaitConfirm,
            /// <summary>
            /// The coming release is ignored.
            /// </summary>
            DontPathOnUp,
        }

        /// <summary>
        /// Snaps the camera after a short stick pan. Deflection accumulates time; on release the
        /// duration is stored and a grace countdown starts. When the countdown expires, the snap
        /// happens only if the duration lies within the min/max thresholds and the centre tile is
        /// explored. With grace 0.2, min 0.1 and max 1.0, a 0.5 s pan snaps 0.2 s after release,
        /// and a 2 s pan never does.
        /// </summary>
        private void UpdateAutoAim()
        {
            if (!_clientSettings.Gamepad.AutoAim)
            {
                _cameraPanTimer = _cameraPanGraceTimeTimer = 0f;
                return;
            }

            Vector2 stick = _inputManager.GetStick(this, InputActions.Camera.MoveCamera);
            // Any non-zero deflection counts as panning; resuming the pan during grace cancels the
            // grace and times a fresh pan from zero.
            bool panningCamera = stick.sqrMagnitude != 0f;

            bool cameraSnapping = false;

            if (panningCamera)
            {
                _cameraPanTimer += Time.deltaTime;
                _cameraPanGraceTimeTimer = 0f;
            }
            else if (_cameraPanTimer > 0f)
            {
                _cameraPanDuration = _cameraPanTimer;
                _cameraPanTimer = 0f;
                _cameraPanGraceTimeTimer = _settings.AutoAim.CameraSnapGraceTime;
            }

            if (_cameraPanGraceTimeTimer > 0f)
            {
                _cameraPanGraceTimeTimer -= Time.deltaTime;

                // The snap decision is made only on the frame the grace countdown crosses zero.
                if (_cameraPanGraceTimeTimer <= 0f)
                {
                    Vector2Int fogTilePos = GetTileAtScreenCenter(true);
                    bool isFog = _fogRenderer.GetFog(fogTilePos.x, fogTilePos.y) == 0;

                    cameraSnapping =
                        _cameraPanDuration >= _settings.AutoAim.CameraPanTimerMinThreshold
                        && _cameraPanDuration <= _settings.AutoAim.CameraPanTimerMaxThreshold
                        && !isFog;

                    _cameraPanGraceTimeTimer = 0f;
                }
            }

            // On every other frame the last snap targets stay as they are.
            if (!cameraSnapping) return;

            IMapEntity toSnapExclusivelyToMapEntity = null;
            ICommanderState toSnapExclusivelyToWielder = null;
            Vector3? target = null;
            bool applyOffset = true;

            // During a south hold, target stays null, so the camera stays still and the
            // last-snapped memory is cleared below.
            switch (_pathOnHold.state)
            {
                case PathOnHoldState.HeldChangedTile:
                case PathOnHoldState.HeldSameTile:
                    // do nothing
                    break;
                default:
                    // 1. Accurately raycast tiles for map entities, and if
                    // the hovered tile holds a map entity, then only consider that for camera snapping.
                    if (_hoverState.MapEntity != null && _hoverState.MapEntity != _lastSnappedToEntity)
                    {
                        // With a view, the box-collider centre is used; without one, the entity
                        // tile's world point is used with the offset applied.
                        target = _mapEntityViewManager.HasView(_hoverState.MapEntity.Id)
                            ? GetSnappableGirth(_mapEntityViewManager.GetView(_hoverState.MapEntity.Id), out applyOffset)
                            : _converter.PointToWorld(_hoverState.MapEntity.Position.ToInt2()).ToVector3();
                        toSnapExclusivelyToMapEntity = _hoverState.MapEntity;
                    }
                    // 2. Consider taking wielder into focus with this.
                    else if (_hoverState.Commander != null && _hoverState.Commander != _lastSnappedToWielder)
                    {
                        target = _converter.PointToWorld(_hoverState.Commander.Position.ToInt2()).ToVector3();
                        toSnapExclusivelyToWielder = _hoverState.Commander;
                    }
                    // 3. Otherwise, perform a range (sphere)cast in camera forward direction,
                    // and filter out any non-interactable map entities.
                    // Consider snapping camera to nearest matching target item in there.
                    else
                    {
                        // Fallback: sphere-cast along the screen-centre ray and keep the nearest
                        // hit that has a hoverable entity or a commander on its tile.
                        var ray = _camera.GetBrainCamera().ViewportPointToRay((Vector2)new Vector3(.5f, .5f));
                        using var poolScope = ListPool<ObjectRaycaster.HitPoint>.Get(out var points);

                        _objectRaycaster.SphereCastPoint(ray, _settings.AutoAim.SphereCastRadius, _converter, points);

                        ObjectRaycaster.HitPoint? nearestHit = null;
                        IMapEntity nearestMapEntity = null;
                        MapEntityViewBehavior nearestViewBehavior = null;
                        ICommanderState nearestCommander = null;

                        foreach (var hit in points)
                        {
                            // Filter out map entities that don't match
                            // what we can interact with.
                            var viewB = hit.Object.Transform.GetComponentInChildren<MapEntityViewBehavior>();
                            IMapEntity mapEntity = null;

                            // A hit with an entity view must resolve to a hoverable entity other
                            // than the last snapped one; a hit without a view can still count
                            // through a commander standing on its tile.
                            if (viewB != null)
                            {
                                mapEntity = _facade.MapEntities.Get(viewB.MapEntityStateId);
                                if (mapEntity == null || mapEntity == _lastSnappedToEntity || !mapEntity.CanHover())
                                    continue;
                            }

                            var commander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, hit.Tile);

                            if (commander != null && commander == _lastSnappedToWielder)
                                continue;

                            if (mapEntity == null && commander == null)
                                continue; // invalid target

                            // Strict < keeps the first of equally distant hits.
                            if (hit.PhysicsDistance < (nearestHit?.PhysicsDistance ?? float.PositiveInfinity))
                            {
                                nearestHit = hit;
                                nearestMapEntity = mapEntity;
                                nearestViewBehavior = viewB;
                                nearestCommander = commander;
                            }
                        }

                        if (nearestHit != null)
                        {
                            // A raw hit point keeps applyOffset true, so the configured offset is
                            // added below.
                            target = nearestViewBehavior != null
                                ? GetSnappableGirth(nearestViewBehavior, out applyOffset)
                                : nearestHit.Value.ObjectPoint;
                            toSnapExclusivelyToMapEntity = nearestMapEntity;
                            toSnapExclusivelyToWielder = nearestCommander;
                        }
                    }
                    break;
            }

            if (target != null)
            {
                if (applyOffset)
                    target += _settings.AutoAim.SnapTargetOffset;
                _cameraController.MoveToPosition(target.Value);
            }

            // Written even when nothing was targeted, so a failed snap clears the exclusion for
            // the next attempt.
            _lastSnappedToEntity = toSnapExclusivelyToMapEntity;
            _lastSnappedToWielder = toSnapExclusivelyToWielder;
        }

        /// <summary>
        /// Returns the world point to aim at for an entity view. When a BoxCollider exists among
        /// the children, inactive ones included, it takes the collider's centre x and z with the
        /// root's local y and maps that point through the root's localToWorld matrix; no offset is
        /// needed then. Without a collider it returns the root's world position and asks for the
        /// offset.
        /// </summary>
        internal static Vector3 GetSnappableGirth(IMapEntityView view, out bool applyOffset)
        {
            applyOffset = true; // For entities lacking a snap collider.
            var entityPrimaryTransform = view.WorldTransform.MonoTransform;
            var desiredPointingCollider = entityPrimaryTransform.GetComponentInChildren<BoxCollider>(true);

            if (desiredPointingCollider != null)
            {
                applyOffset = false; // None needed.
                var center = desiredPointingCollider.center;

                // Take local position, and adjust to be center
                // and pointable point, instead of simply a point in the world.
                var locallyAlignedCenter = new Vector3(
                    center.x,
                    entityPrimaryTransform.localPosition.y,
                    center.z
                );

                return entityPrimaryTransform.localToWorldMatrix.MultiplyPoint(locallyAlignedCenter);
            }

            return entityPrimaryTransform.position;
        }

        /// <summary>
        /// A tap does nothing over a tile with fog value 0 or while the pointer is still holding. A
        /// tap on the hovered tile is handed to the south-release logic through the flag; a tap on
        /// any other tile centres the camera there.
        /// </summary>
        public override void HandlePrimaryInputClick()
        {
            if (!Controller.CanUseScreenInput)
                return;

            var fogTile = GetTileAtTouchPos();

            bool isFog = _fogRenderer.GetFog(fogTile.x, fogTile.y) == 0;

            if (isFog)
                return;

            if (_inputManager.Screen.Primary.IsHolding)
                return;

            if (_hoverState.Tile == fogTile)
            {
                _touchedScreenCenterTileThisFrame = true;
                return;
            }

            var worldPos = _converter.PointToWorld(fogTile.ToInt2()).ToVector3();
            _cameraController.MoveToPosition(worldPos);
        }

        /// <summary>
        /// Selects at the touched tile once per hold; _holding blocks repeats until
        /// HandlePrimaryInputEnd clears it.
        /// </summary>
        private void HandlePrimaryInputHold()
        {
            if (!Controller.CanUseScreenInput)
                return;

            var fogTile = GetTileAtTouchPos();

            bool isFog = _fogRenderer.GetFog(fogTile.x, fogTile.y) == 0;

            if (isFog)
                return;

            if (!_holding)
            {
                _holding = true;
                TrySelectAt(fogTile);
            }
        }

        private void HandlePrimaryInputEnd()
        {
            _holding = false;
        }

        /// <summary>
        /// Prefers an object-raycast hit on an entity, then a terrain ray through the converter,
        /// and otherwise returns the invalid tile.
        /// </summary>
        private Vector2Int GetTileAtTouchPos()
        {
            var tileRay = _camera.GetBrainCamera().ScreenPointToRay(_inputManager.Screen.Primary.Position);

            var interactionPoint = _objectRaycaster.RaycastPoint(tileRay, _converter, out var tile)
                ? tile
                : INVALID_TILE_POS;

            // Map entity direct interaction hits take priority.
            if (interactionPoint != INVALID_TILE_POS)
                return interactionPoint;

            // Builds a fresh ray from the pointer's x and y with z 0.
            if (!_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(_inputManager.Screen.Primary.Position.x, _inputManager.Screen.Primary.Position.y, 0f)), out int2 tilePos, out _))
                tilePos = new int2(INVALID_TILE_POS.x, INVALID_TILE_POS.y);

            return tilePos.ToVector2Int();
        }

        /// <summary>
        /// Both outputs are always assigned; the result is true when either a commander or an
        /// entity is present.
        /// </summary>
        private bool GetCommanderOrEntityAtPoint(Vector2Int tilePos, out ICommanderState commander, out IMapEntity mapEntity)
        {
            int teamInControl = _facade.Teams.LocalTeamInControlId;
            commander = _facade.Commanders.GetAtPoint(teamInControl, tilePos);
            mapEntity = _facade.MapEntities.GetAt(teamInControl, tilePos);
            return commander != null || mapEntity != null;
        }

        /// <summary>
        /// Set by the first pointer-hold callback and cleared on pointer end.
        /// </summary>
        private bool _holding;
        /// <summary>
        /// Casts through viewport (0.5, 0.5); the Vector2 converts to a Vector3 with z 0. Returns
        /// the invalid tile when neither cast hits.
        /// </summary>
        private Vector2Int GetTileAtScreenCenter(bool useObjectRaycaster)
        {
            var ray = _camera.GetBrainCamera().ViewportPointToRay((Vector2)new Vector3(.5f, .5f));

            if (useObjectRaycaster && _objectRaycaster.RaycastPoint(ray, _converter, out var tilePos))
            {
                return tilePos;
            }

            if (!_converter.Raycast(ray, out int2 pos, out _))
                return INVALID_TILE_POS;

            return pos.ToVector2Int();
        }

        /// <summary>
        /// Commanders take priority over entities; targets that are already selected or cannot be
        /// selected are skipped, and false lets callers play the ground effect.
        /// </summary>
        private bool TrySelectAt(Vector2Int tilePos)
        {
            if (!GetCommanderOrEntityAtPoint(tilePos, out var commander, out var mapEntity))
                return false;

            if (commander != null && commander != _selectionHandler.SelectedCommander && _selectionHandler.CanSelect(commander))
            {
                _selectionHandler.Select(commander, SelectionSource.World);
                return true;
            }

            if (mapEntity != null && mapEntity != _selectionHandler.SelectedMapEntity && _selectionHandler.CanSelect(mapEntity))
            {
                _selectionHandler.Select(mapEntity, SelectionSource.World);
                return true;
            }

            return false;
        }

        /// <summary>
        /// _showTooltips gates tooltip display in UpdateCurrentTile and is toggled by the state
        /// hooks below.
        /// </summary>
        private bool _startedHoldingTileThisFrame, _showTooltips;

        /// <summary>
        /// Hides the tooltip but leaves _showTooltips as it is, so the tooltip can return on the
        /// next hover change.
        /// </summary>
        public override void HandleNothingSelectedEnter()
        {
            _tooltipManager.HideTileTooltip();
        }

        /// <summary>
        /// Re-enables tooltips; they appear once UpdateCurrentTile next rebuilds the hover.
        /// </summary>
        public override void HandleSelectedCommanderEnter()
        {
            _showTooltips = true;
        }

        public override void HandleSelectedMapEntityEnter()
        {
            _tooltipManager.HideTileTooltip();
            _showTooltips = false;
        }

        public override void HandleWaitForCommanderToFinishEnter()
        {
            _tooltipManager.HideTileTooltip();
            _showTooltips = false;
        }

        public override void HandleMenuSystemOpenEnter()
        {
            _tooltipManager.HideTileTooltip();
            _showTooltips = false;
        }

        /// <summary>
        /// While the menu was open, the hover tile was made invalid, so the next tick rebuilds and
        /// can show the tooltip right away.
        /// </summary>
        public override void HandleMenuSystemOpenExit()
        {
            base.HandleMenuSystemOpenExit();
            _showTooltips = true;
        }

        /// <summary>
        /// Returns the hovered tile as a Vector2; this may be the invalid sentinel.
        /// </summary>
        public override Vector2 GetCurrentMapPoint() => _hoverState.Tile;

        /// <summary>
        /// Runs the base behaviour first, then hides and disables tooltips until a later state hook
        /// enables them again.
        /// </summary>
        public override void HandleWaitingForTurnEnter()
        {
            base.HandleWaitingForTurnEnter();
            _tooltipManager.HideTileTooltip();
            _showTooltips = false;
        }
    }
}
