/*
 * Holds the controller's shared per-selection fields and the two enums that drive its state
 * machine: State names the registered states, and MovementReason records what a commander should
 * do once its move finishes.
 */
using UnityEngine;
using Zenject;
using Fennelia.Sound;
using Fennelia.Utilities;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Utilities;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using Task = System.Threading.Tasks.Task;

namespace SongsOfConquest.Client.Adventure
{
    public partial class HumanAdventureController : IHumanAdventureControllerFacade
    {
        #region Fields
 
        /// <summary>
        /// View of the selected commander, cached on entering SelectedCommander and polled each
        /// tick to tell a moving commander from an idle one.
        /// </summary>
        private ICommanderViewLookup _commanderView;
        private Vector2Int _currentDestinationTile;
        private State _newState;
        private MovementReason _reason;
        private Vector2Int _interactDestination;

        /// <summary>
        /// Set when a stored destination is resumed; it makes the move use the commander's saved
        /// destination and pan the camera, and it is cleared once the view is idle again.
        /// </summary>
        private bool _calledFromMoveToDestination;

        
        private Vector2Int _movementDestination;

        private bool _shouldForceUpdateMovementRange;

        private float _startTimeSelectedCommander;
        /// <summary>
        /// Seconds after entering SelectedCommander before a flagged movement-range refresh runs.
        /// </summary>
        private const float _forceUpdateMovementRangeDelay = 0.1f;

        private Vector2Int _previousDestinationTile;

        private readonly StateMachine<State> _stateMachine;
        
        private AbstractInputModule _currentInputModule;

        #endregion

        #region State Machine Functions
        public enum State
        {
            NothingSelected,
            SelectedCommander,
            SelectedMapEntity,
            CommanderMoveToPoint,
            CommanderInteractMapEntity,
            CommanderAttack,
            WaitForCommanderToFinish,
            MenuSystemOpen,
            CommanderTrade,
            WaitingForTurn,
            SimTurnlocked,
            CommanderTradeTroops,
            /// <summary>
            /// These four names alias existing values, so they compare equal to those values and
            /// run the same registered handlers.
            /// </summary>
            LocalCommanderInteractMapEntity = CommanderInteractMapEntity,
            LocalCommanderApproachInteractMapEntity = CommanderMoveToPoint,
            CommanderMovingToMapEntityInteractablePoint = CommanderInteractMapEntity,
            MoveTooHighElevationCommanderNearMapEntity = CommanderMoveToPoint,
        }

        public enum MovementReason
        {
            Explore,
            Attack,
            Interact,
            Trade,
            TradeTroops,
        }

        #endregion
    }
}
