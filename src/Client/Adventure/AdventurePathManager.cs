/*
 * Draws the movement path preview for the selected commander on the adventure map, driven by a
 * state machine. Each state's enter and exit handlers decide what the path renderer shows. None
 * and WaitingForTurn clear it. SelectedCommander draws the path to the commander's stored
 * destination and clears it on exit. CommanderIsMoving replaces the path with a click marker at
 * the movement target and redraws when it ends. Callers switch states through SetState or
 * SetCommanderIsMoving, SetCurrentTile redraws while a commander is selected, and Initialize puts
 * the machine into None at start.
 */
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Grid;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventurePathManager : IAdventurePathManager, IInitializable
    {
        public enum State
        {
            None,
            SelectedCommander,
            SelectedMapEntity,
            CommanderIsMoving,
            WaitingForTurn
        }

        private IClientAdventureFacade _facade;
        private IPathRenderer _pathRenderer;
        private IInputManager _inputManager;
        
        readonly ISelectionHandler _selectionHandler;
        readonly StateMachine<State> _stateMachine = new("HumanAdventureController: Path", true);
        private Vector2Int _movementDestination;

        [Inject]
        public AdventurePathManager(
            IClientAdventureFacade facade,
            IPathRenderer pathRenderer,
            IInputManager inputManager,
            ISelectionHandler selectionHandler)
        {
            _facade = facade;
            _pathRenderer = pathRenderer;
            _inputManager = inputManager;
            _selectionHandler = selectionHandler;
            
            _stateMachine.RegisterState(State.None, HandleNoneEnter);
            _stateMachine.RegisterState(State.SelectedCommander, HandleSelectedCommanderEnter, null, HandleSelectedCommanderExit);
            // SelectedMapEntity has no handlers, so entering it leaves whatever the previous
            // state's exit handler left on screen.
            _stateMachine.RegisterState(State.SelectedMapEntity);
            _stateMachine.RegisterState(State.CommanderIsMoving, HandleCommanderIsMovingEnter, null, HandleCommanderIsMovingExit);
            _stateMachine.RegisterState(State.WaitingForTurn, HandleWaitingForTurnEnter);
        }

        private void HandleNoneEnter()
        {
            _pathRenderer.Clear();
        }

        public void Initialize()
        {
            _stateMachine.ChangeState(State.None);
        }

        #region Public API

        /// <summary>
        /// Both arguments are ignored. The call only triggers a redraw while a commander is
        /// selected, and it does nothing while waiting for a turn.
        /// </summary>
        public void SetCurrentTile(Vector2Int currentTile, bool isOverUI)
        {
            if (_stateMachine.CurrentStateType == State.WaitingForTurn)
            {
                return;
            }

            if (_stateMachine.CurrentStateType == State.SelectedCommander)
            {
                Refresh();
            }
        }

        public void SetState(State state)
        {
            _stateMachine.ChangeState(state);
        }

        public void SetCommanderIsMoving(Vector2Int movementDestination, Vector2Int interactDestination)
        {
            // Stored before the state change because the CommanderIsMoving enter handler reads it
            // to place the click marker.
            _movementDestination = movementDestination;
            SetState(State.CommanderIsMoving);
        }

        #endregion

        #region SelectedCommander

        void HandleSelectedCommanderEnter()
        {
            Refresh();
        }

        private void Refresh()
        {
            ShowDestination();
        }

        private void ShowDestination()
        {
            if (_pathRenderer == null)
            {
                return;
            }

            // While the secondary screen input is being held, the current drawing is left
            // untouched.
            if (_inputManager.Screen.Secondary.IsActive && _inputManager.Screen.Secondary.IsHolding)
            {
                return;
            }

            var commander = _selectionHandler.SelectedCommander;

            if (!commander.Destination.HasDestination)
            {
                return;
            }

            Vector2Int destination = commander.Destination.Destination;

            if (destination == _selectionHandler.SelectedCommander.Position)
            {
                return;
            }

            if (!_facade.Level.IsPointWithinMapForTravel(destination))
            {
                return;
            }

            if (!_facade.Level.GetIsPointExplored(_selectionHandler.SelectedCommander.TeamId, destination))
            {
                return;
            }

            if (_facade.Teams.IsNotInCurrentTurn(_facade.Teams.LocalTeamInControlId))
            {
                return;
            }

            // Each early return above leaves the previous drawing in place. The renderer is
            // cleared only once the destination passes every check.
            _pathRenderer.Clear();
            var path = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControlId, _selectionHandler.SelectedCommander.Position, destination);

            if (!path.GetIsValid())
            {
                return;
            }

            // When the final path point is not a valid place to stop, the array is shortened by
            // one, so the drawn path ends on the point before it.
            if (!_facade.Level.IsValidMoveDestination(_facade.Teams.LocalTeamInControlId, path.Last().point.ToVector2Int()))
            {
                System.Array.Resize(ref path, path.Length - 1);
            }

            var mapEntity = _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, destination);
            float interactionCost = 0;

            // An entity at the destination adds its interaction cost only if this commander has
            // not visited it; otherwise the cost stays 0.
            if (mapEntity != null && !mapEntity.DidVisit(_selectionHandler.SelectedCommander.Id))
            {
                interactionCost = mapEntity.GetInteractionCost(_selectionHandler.SelectedCommander.Id);
            }

            // Finds the nearest point toward the destination that can be reached with the
            // commander's MovesLeft.
            var closestDestination = _facade.Level.GetClosestReachablePoint(_facade.Teams.LocalTeamInControlId, commander.Position, destination, 
                commander.MovesLeft);

            // The extra node at the destination carries the interaction cost, separately from the
            // travel costs in the path.
            _pathRenderer.Draw(path, commander.MovesLeft, commander.Stats.Movement.GetValue(), closestDestination, new PathNode()
            {
                point = destination.ToInt2(),
                travelCost = interactionCost
            });
        }

        void HandleSelectedCommanderExit()
        {
            _pathRenderer.Clear();
        }

        #endregion

        #region CommanderIsMoving

        void HandleCommanderIsMovingEnter()
        {
            _pathRenderer.Clear();
            _pathRenderer.DrawClickMarker(_movementDestination);
        }

        void HandleCommanderIsMovingExit()
        {
            // Redraws only when a commander is still selected, since ShowDestination reads the
            // selected commander's destination.
            if (_selectionHandler.SelectedCommander != null)
            {
                Refresh();
            }
        }

        #endregion

        #region WaitingForTurn

        void HandleWaitingForTurnEnter()
        {
            _pathRenderer.Clear();
        }

        #endregion
    }
}
