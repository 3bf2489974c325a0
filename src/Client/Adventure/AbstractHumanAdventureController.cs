/*
 * Drives the local player's adventure-map input through a state machine keyed by the State enum,
 * so that selecting, moving, trading, attacking and interacting happen as ordered state changes.
 * Facade, selection, menu and input events call into the controller and switch states. Tick first
 * runs the subclass's OnTick, then updates the current state. Each state's enter handler sets the
 * highlight, path, cursor and grid managers. Movement states save a MovementReason, and when the
 * commander's view goes idle again the WaitForCommanderToFinish state reads it to pick the
 * follow-up: trade, trade troops, attack, interact or plain selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Utilities;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Subclasses supply OnTick, Point and the empty virtual input handlers. Those handlers fill
    /// _currentDestinationTile, _newState and _reason before changing state. Initialize must run
    /// before Tick, because it enters the first state and subscribes every handler.
    /// </summary>
    public abstract class AbstractHumanAdventureController : IHumanAdventureController, IInitializable, ITickable, IDisposable
    {
        [Inject] private readonly IMenuSystem _menuSystem;
        [Inject] private readonly IMapEntityViewManager _mapEntityViewManager;
        [Inject] private readonly ISpecialEffectsManager _effectsManager;
        [Inject] private readonly IGroundSpecialEffectMappings _specialEffectGroundMappings;
        [Inject] private readonly ILocalizationHandler _localizationHandler;
        [Inject] private readonly ICommanderViewManager _commanderViewManager;
        [Inject] private readonly IHUDActionSignals _actionSignals;
        [Inject] private readonly IEndTurnProvider _endTurnProvider;

        
        /// <summary>
        /// Gives subclasses the game facade. Commands, commanders, map entities, level queries and
        /// team state are all read through it.
        /// </summary>
        [Inject] protected readonly IClientAdventureFacade _facade;
        [Inject] protected readonly IInputManager _inputManager;
        [Inject] protected readonly ICameraLookup _camera;
        [Inject] protected readonly ICameraController _cameraController;
        [Inject] protected readonly IAdventureCursorManager _cursorManager;
        [Inject] protected readonly IAdventureGridManager _gridManager;
        [Inject] protected readonly ISoundManager _soundManager;
        [Inject] protected readonly ICartographyConverter _converter;
        [Inject] protected readonly IAdventureHighlightManager _highlightManager;
        [Inject] protected readonly IAdventurePathManager _pathManager;
        [Inject] protected readonly Fog.IFogRenderer _fogRenderer;
        [Inject] protected readonly ISelectionHandler _selectionHandler;
        [Inject] protected readonly ITutorialManager _tutorialManager;
        [Inject] protected readonly Fennelia.Networking.IGame _game;
        /// <summary>
        /// Created and filled in the constructor, so it exists before any injected service is used.
        /// </summary>
        protected readonly StateMachine<State> _stateMachine;

        /// <summary>
        /// Raised by InteractWithMapEntity when one or more validation results carry a localization
        /// key, so the UI can show why an interaction was refused.
        /// </summary>
        public Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction { get; set; }
        public Action<DeniedMoveReason> OnDeniedMove { get; set; }

        /// <summary>
        /// Receives the selected commander's id whenever ClearDestination drops that commander's
        /// stored destination.
        /// </summary>
        public Action<int> OnDestinationSet { get; set; }
        public Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
        public Action<Vector2Int?> OnCursorSelectedTile { get; set; }

        /// <summary>
        /// Refused while a commander is moving or its move is being resolved. Because of the
        /// aliases in State, CommanderMoveToPoint and CommanderInteractMapEntity also cover the
        /// move-to-interact and interact states.
        /// </summary>
        public bool CanEndTurn
        {
            get
            {
                State currentState = _stateMachine.CurrentStateType;
                return currentState != State.WaitForCommanderToFinish && currentState != State.CommanderMoveToPoint && currentState != State.CommanderInteractMapEntity;
            }
        }

        /// <summary>
        /// Only the wait for a commander's animation to finish blocks interaction. Menus and the
        /// waiting-for-turn state do not.
        /// </summary>
        public bool CanInteract
        {
            get
            {
                return _stateMachine.CurrentStateType != State.WaitForCommanderToFinish;
            }
        }

        /// <summary>
        /// Screen clicks count only when the pointer is not over UI and the controller is neither
        /// waiting on a commander, behind a menu, nor waiting for its turn.
        /// </summary>
        protected bool CanUseScreenInput
        {
            get
            {
                return !_inputManager.Screen.Primary.IsOverUI && _stateMachine.CurrentStateType != State.WaitForCommanderToFinish && _stateMachine.CurrentStateType != State.MenuSystemOpen && _stateMachine.CurrentStateType != State.WaitingForTurn;
            }
        }

        /// <summary>
        /// The last four members are aliases with the same underlying values. Changing to
        /// InteractWithMapEntity is therefore the same state as CommanderInteractMapEntity, and it
        /// runs the same enter handler.
        /// </summary>
        protected enum State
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
            InteractWithMapEntity = CommanderInteractMapEntity,
            MoveToInteractWithMapEntity = CommanderMoveToPoint,
            CommanderInteractWithSpecialTileNeighbour = CommanderInteractMapEntity,
            CommanderInteractWithMapEntityOnNonNeighbourTile = CommanderMoveToPoint
        }

        /// <summary>
        /// Saved when a move begins, so the wait state knows which action to carry out once the
        /// commander arrives. Explore means no follow-up action.
        /// </summary>
        protected enum MovementReason
        {
            Explore,
            Attack,
            Interact,
            Trade,
            TradeTroops
        }

        /// <summary>
        /// The view of the selected commander, taken on entering SelectedCommander. Its
        /// LatestViewState decides when a move has started and when it has ended.
        /// </summary>
        private ICommanderViewLookup _commanderView;
        /// <summary>
        /// A tile position used to mean "no tile". GetConnectedTiles checks for it before asking
        /// the facade what is on the map there.
        /// </summary>
        protected static readonly Vector2Int INVALID_TILE_POS = new Vector2Int(-100, -100);

        
        /// <summary>
        /// The tile the subclass's input points at. When a move is not driven by the stored
        /// destination, it is the move target.
        /// </summary>
        protected Vector2Int _currentDestinationTile;
        /// <summary>
        /// The state the next action should enter. Set by HandleMoveToDestination, the Mark methods
        /// and subclass input code.
        /// </summary>
        protected State _newState;
        protected MovementReason _reason;
        /// <summary>
        /// The tile of the map entity to interact with. It can differ from the tile the commander
        /// walks to, and the path manager is given both.
        /// </summary>
        protected Vector2Int _interactDestination;
        /// <summary>
        /// True while a move is driven by the commander's stored destination (hotkey or HUD action)
        /// and not by the tile under the cursor. HandleSelectedCommanderUpdate resets it once the
        /// commander's view is idle.
        /// </summary>
        private bool _calledFromMoveToDestination = false;
        /// <summary>
        /// The tile actually requested in the last Move command, or the destination chosen by
        /// HandleMoveToDestination. The wait state hands it to the path manager.
        /// </summary>
        private Vector2Int _movementDestination;
        /// <summary>
        /// Set on each new turn, round-data update or turn-style change. The movement range is then
        /// recomputed a short time after SelectedCommander is entered.
        /// </summary>
        private bool _shouldForceUpdateMovementRange;
        private float _startTimeSelectedCommander;
        private const float _forceUpdateMovementRangeDelay = .1f;

        /// <summary>
        /// -1 means no attack or trade target is pending. The attack and trade enter handlers reset
        /// these to -1 after use.
        /// </summary>
        private int _idToAttack = -1;
        private int _idToTradeWith = -1;
        
        /// <summary>
        /// Compared each SelectedCommander update with _currentDestinationTile, so the cursor range
        /// check runs only when the hovered destination changes.
        /// </summary>
        private Vector2Int _previousDestinationTile;

        [Inject]
        protected AbstractHumanAdventureController()
        {
            // Registration order has no effect. Only the states registered here run handlers:
            // SelectedCommander and WaitForCommanderToFinish have update and exit logic, and
            // MenuSystemOpen has enter and exit.
            _stateMachine = new StateMachine<State>("HumanAdventureController: Main", true);
            _stateMachine.RegisterState(State.NothingSelected, HandleNothingSelectedEnter);
            _stateMachine.RegisterState(State.SelectedMapEntity, HandleSelectedMapEntityEnter);
            _stateMachine.RegisterState(State.SelectedCommander, HandleSelectedCommanderEnter, HandleSelectedCommanderUpdate, HandleSelectedCommanderExit);
            _stateMachine.RegisterState(State.CommanderMoveToPoint, HandleCommanderMoveToPointEnter);
            _stateMachine.RegisterState(State.CommanderInteractMapEntity, HandleCommanderInteractMapEntityEnter);
            _stateMachine.RegisterState(State.CommanderTrade, HandleCommanderTradeEnter);
            _stateMachine.RegisterState(State.CommanderTradeTroops, HandleCommanderTradeTroopsEnter);
            _stateMachine.RegisterState(State.CommanderAttack, HandleCommanderAttackEnter);
            _stateMachine.RegisterState(State.WaitForCommanderToFinish, HandleWaitForCommanderToFinishEnter, HandleWaitForCommanderToFinishUpdate, HandleWaitForCommanderToFinishExit);
            _stateMachine.RegisterState(State.MenuSystemOpen, HandleMenuSystemOpenEnter, exit: HandleMenuSystemOpenExit);
            _stateMachine.RegisterState(State.WaitingForTurn, HandleWaitingForTurnEnter);
        }

        public virtual void Initialize()
        {
            _selectionHandler.OnCommanderChanged += HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged += HandleSelectedMapEntityChanged;
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnForceInteractWithMapEntity += HandleForceInteractWithMapEntity;
            _facade.Commands.OnBattleHidden += HandleBattleHidden;
            _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _facade.Commands.OnTurnStyleUpdated += HandleTurnStyleChanged; 
            // Keyboard actions go to the same methods the HUD uses, so the hotkey and button paths
            // keep the same checks.
            _inputManager.AddInputCallback(InputActions.Adventure.NextCommander, TrySelectNextIdleCommander);
            _inputManager.AddInputCallback(InputActions.Adventure.NextTown, TrySelectNextTown);
            _inputManager.AddInputCallback(InputActions.Common.EndTurn, TryPerformEndTurn);
            _inputManager.AddInputCallback(InputActions.Adventure.MoveToDestination, HandleHotkeyMoveToDestination);

            _menuSystem.OnMenuOpen += RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed += RegisterMenuSystemClosed;

            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;

            _inputManager.Screen.Primary.OnStart += HandlePrimaryInputStart;
            _inputManager.Screen.Primary.OnClick += HandlePrimaryInputClick;
            
            _inputManager.Screen.Secondary.OnStart += HandleSecondaryInputStart;
            _inputManager.Screen.Secondary.OnEnd += HandleSecondaryInputEnded;
            
            _actionSignals.OnMoveToDestination += HandleMoveToDestination;

            // Entering NothingSelected last means every subscription is in place before the first
            // state's managers are set.
            _stateMachine.ChangeState(State.NothingSelected);
        }
        
        /// <summary>
        /// After a battle closes, the selected commander's stored destination is dropped. The team
        /// ids are not used.
        /// </summary>
        private void HandleBattleHidden(int attackerTeamId, int defenderTeamId)
        {
            if (_selectionHandler.SelectedCommander != null)
            {
                ClearDestination();
            }
        }
        
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            UpdateCurrentTurnState();
        }

        private void HandleRoundDataUpdated(OnRoundDataUpdated obj)
        {
            UpdateCurrentTurnState();
        }

        /// <summary>
        /// Picks the state after a turn, round or turn-style change. If the local team may use the
        /// HUD, the selection decides between commander, map entity or nothing. Otherwise the
        /// controller moves to WaitingForTurn, and it skips that change when already there so the
        /// enter handler does not rerun.
        /// </summary>
        private void UpdateCurrentTurnState()
        {
            _shouldForceUpdateMovementRange = true;

            if (CanLocalTeamUseHUD(_facade))
            {
                if (_selectionHandler.SelectedCommander != null)
                {
                    _stateMachine.ChangeState(State.SelectedCommander);
                }
                else if (_selectionHandler.SelectedMapEntity != null)
                {
                    _stateMachine.ChangeState(State.SelectedMapEntity);
                }
                else
                {
                    _stateMachine.ChangeState(State.NothingSelected);
                }
            }
            else if (_stateMachine.CurrentStateType != State.WaitingForTurn)
            {
                _stateMachine.ChangeState(State.WaitingForTurn);
            }
        }

        public virtual void Dispose()
        {
            _selectionHandler.OnCommanderChanged -= HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged -= HandleSelectedMapEntityChanged;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnForceInteractWithMapEntity -= HandleForceInteractWithMapEntity;
            _facade.Commands.OnBattleHidden -= HandleBattleHidden;
            _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _facade.Commands.OnTurnStyleUpdated -= HandleTurnStyleChanged;

            // Input callbacks added in Initialize are not removed one by one. This controller is
            // passed to the input manager's Unregister instead.
            _inputManager.Unregister(this);
            _menuSystem.OnMenuOpen -= RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed -= RegisterMenuSystemClosed;

            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;

            _inputManager.Screen.Primary.OnStart -= HandlePrimaryInputStart;
            _inputManager.Screen.Primary.OnClick -= HandlePrimaryInputClick;
            
            _inputManager.Screen.Secondary.OnStart -= HandleSecondaryInputStart;
            _inputManager.Screen.Secondary.OnEnd -= HandleSecondaryInputEnded;
            
            _actionSignals.OnMoveToDestination -= HandleMoveToDestination;
        }

        private void HandleTurnStyleChanged()
        {
            UpdateCurrentTurnState();
        }
        
        protected virtual void HandlePrimaryInputStart()
        {
            
        }

        protected virtual void HandlePrimaryInputClick()
        {
            
        }

        /// <summary>
        /// Assumes a commander is selected, because it dereferences SelectedCommander. Callers such
        /// as HandleBattleHidden check for one first.
        /// </summary>
        protected virtual void ClearDestination()
        {
            _soundManager.PostEvent("Adventure_Movement_ClearDestination");
            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
            OnDestinationSet?.SafeInvoke(_selectionHandler.SelectedCommander.Id);
            _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
        }

        /// <summary>
        /// Acts only when both the commander and a client map entity exist and the commander's team
        /// is neither remote nor AI. Forced interactions for other players are ignored here.
        /// </summary>
        private void HandleForceInteractWithMapEntity(ForceInteractMapEntityCommand.Response response)
        {
            ICommanderState actingCommander = _facade.Commanders.Get(response.CommanderId);
            IClientMapEntity interactableMapEntity = _facade.MapEntities.Get(response.MapEntityId) as IClientMapEntity;

            if (actingCommander == null || interactableMapEntity == null || _facade.Teams.GetIsRemoteOrAI(actingCommander.TeamId))
            {
                return;
            }
            
            InteractWithMapEntity(response.CommanderId, interactableMapEntity, interactableMapEntity.Position);
        }

        /// <summary>
        /// Does nothing until the facade reports a local team in control. OnTick runs before the
        /// state update, so subclass input set this frame is seen by the current state's update.
        /// </summary>
        public void Tick()
        {
            if (_stateMachine == null || _facade.Teams.LocalTeamInControl == null)
            {
                return;
            }
            
            OnTick();
            
            _stateMachine.Update();
        }

        /// <summary>
        /// Parks the controller in MenuSystemOpen, which clears every map overlay. EnableController
        /// undoes this by re-entering the state that fits the current selection.
        /// </summary>
        public void DisableController()
        {
            _stateMachine.ChangeState(State.MenuSystemOpen);
        }

        public void EnableController()
        {
            if (_selectionHandler.SelectedCommander != null)
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }
            else if (_selectionHandler.SelectedMapEntity != null)
            {
                _stateMachine.ChangeState(State.SelectedMapEntity);
            }
            else
            {
                _stateMachine.ChangeState(State.NothingSelected);
            }
        }

        private GameObject _groundClickSoundObject;

        /// <summary>
        /// The three overloads all end in the private one. A screen point is raycast onto the map,
        /// then converted to a tile. A tile is converted to a world point, with its height set from
        /// the level's entity height.
        /// </summary>
        protected void PlayClickOnGroundSpecialEffect()
        {
            PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
        }

        protected void PlayClickOnGroundSpecialEffect(Vector2 screenPos)
        {
            bool validPosition = _converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(screenPos), out float3 hit);

            // A ray that misses the map plays no sound and no effect.
            if (!validPosition)
            {
                return;
            }
            
            Vector2Int tilePos = _converter.WorldToPoint(hit).ToVector2Int();
            
            PlayClickOnGroundSpecialEffect(tilePos, hit);
        }

        protected void PlayClickOnGroundSpecialEffect(Vector2Int tilePos)
        {
            Vector3 worldPos = _converter.PointToWorld(tilePos.ToInt2()).UpdateHeight(_facade.Level.GetEntityHeight(tilePos));
            
            PlayClickOnGroundSpecialEffect(tilePos, worldPos);
        }

        private void PlayClickOnGroundSpecialEffect(Vector2Int tilePos, Vector3 worldPos)
        {
            string key = _facade.Level.GetGroundSpecialEffectKey(tilePos);

            // The single shared sound object is moved to the click point, so the ground-type
            // switch and the event are set on that one emitter.
            GroundClickSoundObject.transform.position = worldPos;

            var groundSound = _facade.Level.GetGroundSoundKey(tilePos);

            _soundManager.SetSwitch("GroundType", groundSound, GroundClickSoundObject);
            _soundManager.PostEvent("Adventure_ClickOnGround", GroundClickSoundObject);
            // Random.Range with int bounds excludes the upper bound, so it returns 0 or 1. The
            // last argument is therefore true about half the time.
            _effectsManager.Apply((ushort) _specialEffectGroundMappings.GetAdventureEffect(key), new WorldPositionSpecialEffectTarget(worldPos), UnityEngine.Random.Range(0, 2) > 0);
        }

        /// <summary>
        /// Created on first use and reused afterwards. Unity's null comparison also treats a
        /// destroyed GameObject as null, so a destroyed one is created again.
        /// </summary>
        private GameObject GroundClickSoundObject
        {
            get
            {
                if(_groundClickSoundObject == null)
                {
                    _groundClickSoundObject = new GameObject("GroundClickSoundObject");
                }

                return _groundClickSoundObject;
            }
        }

        /// <summary>
        /// Requires a selected commander. It sets that commander's view to idle, and the wait state
        /// then sees Idle on its next update and goes on to the follow-up state.
        /// </summary>
        protected void FastForwardCommander()
        {
            _soundManager.PostEvent("Adventure_FastForwardWielder");
            _commanderViewManager.GetViewController(_selectionHandler.SelectedCommander.Id)?.SetAsIdle();
            ICommanderViewLookup lookup = _commanderViewManager.GetViewLookup(_selectionHandler.SelectedCommander.Id);

            if (lookup != null)
            {
                _effectsManager.Apply((ushort)SpecialEffectsType.FastForwardNormal, lookup, false);
            }
        }

        protected virtual void HandleSecondaryInputStart()
        {
            
        }
        
        protected virtual void HandleSecondaryInputEnded()
        {
            
        }
        
        /// <summary>
        /// A commander of the same team becomes a trade. A commander of a team that is not a
        /// partner becomes an attack. A partner team's commander changes nothing, so _newState and
        /// _reason keep whatever the caller set. Not being adjacent means the commander moves
        /// first.
        /// </summary>
        protected void MarkInteractionStateWithCommander(ICommanderState commanderAtPoint, bool areNeighbours)
        {
            if (_selectionHandler.SelectedCommander.TeamId == commanderAtPoint.TeamId)
            {
                _idToTradeWith = commanderAtPoint.Id;
                _reason = MovementReason.Trade;
                _newState = areNeighbours ? State.CommanderTrade : State.CommanderMoveToPoint;
            }
            else if (!_facade.Teams.IsInPartnership(_selectionHandler.SelectedCommander.TeamId, commanderAtPoint.TeamId))
            {
                _idToAttack = commanderAtPoint.Id;
                _reason = MovementReason.Attack;
                _newState = areNeighbours ? State.CommanderAttack : State.CommanderMoveToPoint;
            }
        }

        /// <summary>
        /// Only a commander of the same team can trade troops. For any other commander, _newState
        /// and _reason are left unchanged.
        /// </summary>
        protected void MarkTradeTroopsWithCommander(ICommanderState commanderAtPoint, bool areNeighbours)
        {
            if (_selectionHandler.SelectedCommander.TeamId == commanderAtPoint.TeamId)
            {
                _idToTradeWith = commanderAtPoint.Id;
                _reason = MovementReason.TradeTroops;
                _newState = areNeighbours ? State.CommanderTradeTroops : State.CommanderMoveToPoint;
            }
        }
        
        protected virtual void HandleNothingSelectedEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);
            _pathManager.SetState(AdventurePathManager.State.None);
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.Hover);
        }

        /// <summary>
        /// Saves the view lookup and the entry time used by the movement-range delay. If the
        /// commander already stands on its stored destination, that destination is dropped so no
        /// leftover path is shown.
        /// </summary>
        protected virtual void HandleSelectedCommanderEnter()
        {
            _commanderView = _commanderViewManager.GetViewLookup(_selectionHandler.SelectedCommander.Id);
            _highlightManager.SetState(AdventureHighlightManager.State.SelectedCommander);
            _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
            _cursorManager.SetState(AdventureCursorManager.State.SelectedCommander);
            _gridManager.SetState(AdventureGridManager.State.Hover);
            _startTimeSelectedCommander = Time.time;
            
            // Lets clear the destination IF we actually have reached it.
            ICommanderState commander = _selectionHandler.SelectedCommander;

            if (commander != null && commander.Destination.HasDestination && commander.Position == commander.Destination.Destination)
            {
                commander.Destination.HasDestination = false;

            }
        }

        private void HandleSelectedCommanderUpdate()
        {

            // When the local team is SimTurnLocked, the grid, highlights and path are hidden and
            // the rest of the update is skipped, so no move can start from this state.
            if(_facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id) == TeamInteractionState.SimTurnLocked)
            {
                _gridManager.SetState(AdventureGridManager.State.None);
                _highlightManager.SetState(AdventureHighlightManager.State.None);
                _pathManager.SetState(AdventurePathManager.State.None);
                return;
            }

            // Waits more than 0.1 s after entering the state. For example, entering at 5.00 s with
            // the flag set makes the first update after 5.10 s recompute the range and clear the
            // flag.
            if (_shouldForceUpdateMovementRange && Time.time - _startTimeSelectedCommander > _forceUpdateMovementRangeDelay)
            {
                _gridManager.SetMovementRange();
                _shouldForceUpdateMovementRange = false;
            }
            
            if (_previousDestinationTile != _currentDestinationTile)
            {
                _gridManager.CheckCursorInRange();
                _previousDestinationTile = _currentDestinationTile;
            }

            // A view that is no longer idle means a command has started moving the commander. The
            // controller then hands over to the wait state, which blocks input until the view is
            // idle again.
            if (_commanderView != null && _commanderView.LatestViewState != CommanderViewStateType.Idle)
            {
                _stateMachine.ChangeState(State.WaitForCommanderToFinish);
            }
            else if (_calledFromMoveToDestination)
            {
                _calledFromMoveToDestination = false;
            }
        }

        private void HandleSelectedCommanderExit()
        {
            _gridManager.ClearMovementRange();
        }

        protected virtual void HandleSelectedMapEntityEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.SelectedMapEntity);
            _pathManager.SetState(AdventurePathManager.State.SelectedMapEntity);
            _cursorManager.SetState(AdventureCursorManager.State.SelectedMapEntity);
            _gridManager.SetState(AdventureGridManager.State.Hover);

            // The managers are set even with no entity selected. Only the entity's own Select call
            // needs one, and its toasts are discarded.
            if (_selectionHandler.SelectedMapEntity == null)
            {
                return;
            }
            
            ((IClientMapEntity)_selectionHandler.SelectedMapEntity).Select(_facade.Teams.LocalTeamInControl.Id, out var toasts);
        }

        /// <summary>
        /// Always ends in SelectedCommander, whether or not a move was sent. The target is the
        /// stored destination for hotkey moves and the hovered tile otherwise. The path is cut to
        /// what MovesLeft allows, and a cut path keeps the full target as the stored destination.
        /// For example, 10 steps with 4 moves left sends the commander 4 steps and keeps the
        /// destination. A hotkey move also moves the camera toward the reachable point.
        /// </summary>
        private void HandleCommanderMoveToPointEnter()
        {
            _gridManager.ClearMovementRange();
            Vector2Int destination = _calledFromMoveToDestination ? _selectionHandler.SelectedCommander.Destination.Destination : _currentDestinationTile;
            Vector2Int startPost = _selectionHandler.SelectedCommander.Position;
            
            // An invalid path sends no command and plays no sound. Control goes straight to the
            // final state change.
            PathNode[] path = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControl.Id, startPost, destination);

            if (path.GetIsValid())
            {
                PathNode closest = _facade.Level.GetClosestReachablePoint(_facade.Teams.LocalTeamInControl.Id, startPost, path, _selectionHandler.SelectedCommander.MovesLeft);
                Vector2Int newDestination = new Vector2Int(closest.point.x, closest.point.y);
                bool validMove = _facade.Commands.CanMove(_selectionHandler.SelectedCommander.Id, newDestination);

                // Reaching its own tile counts as no move. CanMove must also accept the cut-down
                // target before Move is sent.
                if (newDestination != startPost && validMove)
                {
                    if (!_calledFromMoveToDestination)
                    {
                        if (newDestination == destination)
                        {
                            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                        }
                        else
                        {
                            _selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
                        }
                    }
                    else
                    {
                        _cameraController.MoveToPosition(_converter.PointToWorld(newDestination.ToInt2()));
                        if (newDestination == _selectionHandler.SelectedCommander.Destination.Destination)
                        {
                            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                        }
                    }

                    // Saved before Move so the wait state can give the path manager the tile the
                    // commander is walking to.
                    _movementDestination = newDestination;
                    
                    _soundManager.PostEvent("Adventure_ConfirmWielderMove");
                    _facade.Commands.Move(_selectionHandler.SelectedCommander.Id, newDestination);
                }
                else
                {
                    // Even when the move is refused, a cursor-driven click still records a target
                    // that is out of reach, so it stays as the stored destination.
                    if (!_calledFromMoveToDestination)
                    {
                        if (newDestination == destination)
                        {
                            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                        }
                        else
                        {
                            _selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
                        }
                    }

                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                }
            }
            
            _stateMachine.ChangeState(State.SelectedCommander);
        }

        /// <summary>
        /// Interacts only when the target is an interaction point on a neighbouring tile with a
        /// valid elevation difference. Otherwise it returns to SelectedCommander without acting.
        /// The reason is reset after the state change, so the reset is not seen by the
        /// SelectedCommander enter handler.
        /// </summary>
        private void HandleCommanderInteractMapEntityEnter()
        {
            if (_facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination) &&
                _facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControl.Id, _interactDestination))
            {
                InteractWithMapEntity(_selectionHandler.SelectedCommander.Id, _facade.MapEntities.GetAt<IClientMapEntity>(_facade.Teams.LocalTeamInControl.Id, _interactDestination), _interactDestination);
                _selectionHandler.SelectedCommander.Destination.HasDestination = false;
            }

            _stateMachine.ChangeState(State.SelectedCommander);
            _reason = MovementReason.Explore;
        }

        /// <summary>
        /// Raises the trade event only if the partner still exists and is adjacent. In that case
        /// the controller stays in CommanderTrade and waits for another event to change the state.
        /// The target id and reason are cleared either way.
        /// </summary>
        private void HandleCommanderTradeEnter()
        {
            bool neighbours = false;

            if (_idToTradeWith != -1)
            {
                ICommanderState trader = _facade.Commanders.Get(_idToTradeWith);

                if (trader != null)
                {
                    neighbours = _facade.Level.AreNeighbors(_selectionHandler.SelectedCommander.Position, trader.Position);
                }
            }

            if (neighbours)
            {
                TradeInitiatedPayload payload = new TradeInitiatedPayload(_selectionHandler.SelectedCommander.Id, _idToTradeWith, false);
                OnTradeInitiated?.SafeInvoke(payload);
            }
            else
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }

            _idToTradeWith = -1;
            _reason = MovementReason.Explore;
        }

        /// <summary>
        /// Works like the trade handler, but the payload's last flag is true to mark a troop trade.
        /// </summary>
        private void HandleCommanderTradeTroopsEnter()
        {
            bool neighbours = false;

            if (_idToTradeWith != -1)
            {
                ICommanderState trader = _facade.Commanders.Get(_idToTradeWith);

                if (trader != null)
                {
                    neighbours = _facade.Level.AreNeighbors(_selectionHandler.SelectedCommander.Position, trader.Position);
                }
            }

            if (neighbours)
            {
                TradeInitiatedPayload payload = new TradeInitiatedPayload(_selectionHandler.SelectedCommander.Id, _idToTradeWith, true);
                OnTradeInitiated?.SafeInvoke(payload);
            }
            else
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }

            _idToTradeWith = -1;
            _reason = MovementReason.Explore;
        }

        /// <summary>
        /// The attack is sent even if the target is not adjacent. The stored destination is dropped
        /// only when the target stands on one of the eight tiles around the attacker. The reason
        /// and target are cleared before returning to SelectedCommander.
        /// </summary>
        private void HandleCommanderAttackEnter()
        {
            if (_idToAttack != -1)
            {
                if (VectorExtensions.NeighboursRelativeEight.Any(x =>
                {
                    Vector2Int neighbour = _selectionHandler.SelectedCommander.Position + x;
                    ICommanderState commander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, neighbour);
                    return commander != null && commander.Id == _idToAttack;
                }))
                {
                    _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                }

                _facade.Commands.Attack(_selectionHandler.SelectedCommander.Id, _idToAttack, AttackCommanderCommand.FightOrFlightHandling.NoDecisionMade);
            }

            _idToAttack = -1;
            _reason = MovementReason.Explore;
            _stateMachine.ChangeState(State.SelectedCommander);
        }

        protected virtual void HandleWaitForCommanderToFinishEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);

            // During a move, the path manager shows the tile being walked to and, for an
            // interaction, the entity tile as the end. Any other view state, such as an attack
            // animation, hides the path.
            if (_commanderView.LatestViewState == CommanderViewStateType.Move)
            {
                _cursorManager.SetState(AdventureCursorManager.State.Waiting);
                _pathManager.SetCommanderIsMoving(_movementDestination, _reason == MovementReason.Interact ? _interactDestination : _movementDestination);
                _highlightManager.SetCommanderIsMoving();
            }
            else
            {
                _pathManager.SetState(AdventurePathManager.State.None);
                _highlightManager.SetState(AdventureHighlightManager.State.None);
            }

            _gridManager.SetState(AdventureGridManager.State.None);
        }
        
        /// <summary>
        /// Polls every tick until the commander's view reports Idle. The saved reason then picks
        /// the follow-up state. Explore goes to SelectedCommander, or to NothingSelected when no
        /// view was found.
        /// </summary>
        private void HandleWaitForCommanderToFinishUpdate()
        {  
            if (_commanderView != null && _commanderView.LatestViewState != CommanderViewStateType.Idle)
            {
                return;
            }
            
            State newState = _commanderView != null ? State.SelectedCommander : State.NothingSelected;
            switch (_reason)
            {
                case MovementReason.Trade:
                    newState = State.CommanderTrade;
                    break;
                case MovementReason.TradeTroops:
                    newState = State.CommanderTradeTroops;
                    break;
                case MovementReason.Attack:
                    newState = State.CommanderAttack;
                    break;
                case MovementReason.Interact:
                    newState = State.CommanderInteractMapEntity;
                    break;
            }
            
            _stateMachine.ChangeState(newState);
        }

        protected virtual void HandleWaitForCommanderToFinishExit()
        {
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.None);
        }

        /// <summary>
        /// Selection changes are ignored while waiting for the turn. UpdateCurrentTurnState applies
        /// the selection when control returns.
        /// </summary>
        private void HandleSelectedMapEntityChanged(MapEntityChangedPayload payload)
        {
            if (_stateMachine.CurrentStateType == State.WaitingForTurn)
            {
                return;
            }

            if (payload.SelectedMapEntity != null)
            {
                _stateMachine.ChangeState(State.SelectedMapEntity);
            }
            else if (_selectionHandler.SelectedCommander != null)
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }
            else
            {
                _stateMachine.ChangeState(State.NothingSelected);
            }
        }

        private void HandleSelectedCommanderChanged(CommanderChangedPayload payload)
        {
            if (_stateMachine.CurrentStateType == State.WaitingForTurn)
            {
                return;
            }

            // Clearing the commander while a map entity is still selected leaves the state alone,
            // because the map-entity handler owns that case.
            if (payload.SelectedCommander != null)
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }
            else if (_selectionHandler.SelectedMapEntity == null)
            {
                _stateMachine.ChangeState(State.NothingSelected);
            }
        }
        
        protected virtual void HandleMenuSystemOpenEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);
            _pathManager.SetState(AdventurePathManager.State.None);
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.None);
        }

        protected virtual void HandleMenuSystemOpenExit()
        {
            
        }

        private void RegisterMenuSystemOpened()
        {
            DisableController();
        }

        /// <summary>
        /// Reopens the controller only on the local team's turn. Otherwise it stays in
        /// MenuSystemOpen until a turn or round update moves it on.
        /// </summary>
        private void RegisterMenuSystemClosed()
        {
            if (_facade.Teams.IsCurrentLocal)
            {
                EnableController();
            }
        }

        /// <summary>
        /// A stopped move resets the reason to Explore, so the wait state does not go on to an
        /// attack, trade or interaction the commander never reached.
        /// </summary>
        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            if (payload.wasStopped)
            {
                _reason = MovementReason.Explore;
            }
        }

        /// <summary>
        /// In a menu, the hotkey works only when the team is fully interactive. While a commander
        /// is still animating, the hotkey fast-forwards it and starts no new move.
        /// </summary>
        private void HandleHotkeyMoveToDestination()
        {
            TeamInteractionState teamInteractionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id);
            
            if (_stateMachine.CurrentStateType == State.MenuSystemOpen && teamInteractionState != TeamInteractionState.FullyInteractive)
            {
                return;
            }

            if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish)
            {
                FastForwardCommander();
                return;
            }
            
            HandleMoveToDestination();
        }
        
        /// <summary>
        /// Returns without acting unless the selected commander has a stored destination. It then
        /// sets the reason, the interact tile and the target state from what lies on that tile.
        /// Setting _calledFromMoveToDestination makes the move handler use the stored destination
        /// in place of the hovered tile.
        /// </summary>
        private void HandleMoveToDestination()
        {
            ICommanderState commander = _selectionHandler.SelectedCommander;
            
            if(commander == null)
            {
                return;
            }

            if(commander.Destination.HasDestination == false)
            {
                return;
            }
            
            // This is the default. A same-team or enemy commander at the destination may replace
            // it through MarkInteractionStateWithCommander.
            _newState = State.CommanderMoveToPoint;
            // Adjacency, the commander lookup and the entity branch all use the stored destination.
            bool neighbours = _facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, commander.Destination.Destination);
            ICommanderState commanderAtPoint = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, commander.Destination.Destination);

            if (commanderAtPoint != null)
            {
                MarkInteractionStateWithCommander(commanderAtPoint, neighbours);
            }
            else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControl.Id, commander.Destination.Destination))
            {
                _interactDestination = commander.Destination.Destination;
                _movementDestination = commander.Destination.Destination;
                _reason = MovementReason.Interact;
                
                // The camera moves so the interaction target is in view before the commander
                // starts walking.
                _cameraController.MoveToIncludePosition(_converter.PointToWorld(_interactDestination.ToInt2()));
                
                _newState = neighbours ? State.CommanderInteractMapEntity : State.CommanderMoveToPoint;
            }
            else
            {
                _reason = MovementReason.Explore;
                _movementDestination = commander.Destination.Destination;
            }

            _calledFromMoveToDestination = true;
            _stateMachine.ChangeState(_newState);
        }

        #region End Turn
        private void TryPerformEndTurn()
        {
            _actionSignals.TryToggleEndTurn?.Invoke();
        }
        #endregion

        protected virtual void HandleWaitingForTurnEnter()
        {
            _cursorManager.SetState(AdventureCursorManager.State.WaitingForTurn);
            _gridManager.SetState(AdventureGridManager.State.WaitingForTurn);
            _pathManager.SetState(AdventurePathManager.State.WaitingForTurn);
            _highlightManager.SetState(AdventureHighlightManager.State.WaitingForTurn);
        }

        /// <summary>
        /// Runs the entity's validation and joins each localized refusal message, each ending with
        /// a newline. The smaller notification is kept only if every result with a message asks for
        /// it. A result's sound plays at the entity's view when the entity has one. The stored
        /// destination is cleared whether the interaction succeeded or not.
        /// </summary>
        private void InteractWithMapEntity(int commanderId, IClientMapEntity entity, Vector2Int interactDestination)
        {
            entity.Interact(commanderId, interactDestination, out IEnumerable<MapEntityValidationResult> results);
            string deniedReason = string.Empty;
            bool useSmallerNotification = true;
            foreach (MapEntityValidationResult result in results)
            {
                if (!string.IsNullOrEmpty(result.LocalizationKey))
                {
                    deniedReason += _localizationHandler.GetText(result.LocalizationKey) + "\n";
                    useSmallerNotification &= result.UseSmallerNotification;
                }

                if (!string.IsNullOrEmpty(result.SoundKey) && _mapEntityViewManager.HasView(entity.Id))
                {
                    _soundManager.PostEvent(result.SoundKey,_mapEntityViewManager.GetView(entity.Id).WorldTransform.MonoTransform.gameObject);
                }
            }

            if (!string.IsNullOrEmpty(deniedReason))
            {
                OnDeniedEntityInteraction?.SafeInvoke(new OnDeniedEntityInteractionPayload(entity.Id, commanderId, _localizationHandler.GetText(entity.NameKey), deniedReason, useSmallerNotification));
            }
            
            ICommanderState commander = _selectionHandler.SelectedCommander;
            if(commander != null && commander.Destination.HasDestination)
            {
                commander.Destination.HasDestination = false;
            }
        }

        /// <summary>
        /// Returns the tiles that belong to what is at tilePos. An entity with local interaction
        /// points gives its calculated points, and otherwise just the tile. A non-partner commander
        /// gives its zone-of-control points, and a partner gives just the tile. An empty tile, or
        /// INVALID_TILE_POS, gives an array holding only that tile. When both an entity and a
        /// commander are present, both sets are appended.
        /// </summary>
        protected Vector2Int[] GetConnectedTiles(Vector2Int tilePos)
        {
            IMapEntity mapEntity = tilePos == INVALID_TILE_POS ? null : _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControl.Id, tilePos);
            ICommanderState commanderAtPoint = tilePos == INVALID_TILE_POS ? null : _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControl.Id, tilePos);
            if (commanderAtPoint == null && mapEntity == null)
            {
                return new[] { tilePos };
            }

            List<Vector2Int> tiles = new List<Vector2Int>();

            if (mapEntity != null)
            {
                IInteractableComponent interactableComponent = mapEntity.GetComponent<IInteractableComponent>();
                
                if (interactableComponent != null && interactableComponent.LocalInteractionPoints.Length > 0)
                {
                    tiles.AddRange(interactableComponent.CalculatedInteractionPoints);
                }
                else
                {
                    tiles.Add(tilePos);
                }

            }

            if (commanderAtPoint != null)
            {
                // -1 is used as the team id when no local team is in control.
                int localTeamId = _facade.Teams.LocalTeamInControl?.Id ?? -1;
                if (!_facade.Teams.IsInPartnership(commanderAtPoint.TeamId, localTeamId))
                {
                    _facade.Commanders.GetZoneOfControlPoints(_facade.Teams.LocalTeamInControl.Id, commanderAtPoint.Id).ForEach(x=>tiles.Add(x.ToVector2Int()));
                }
                else
                {
                    tiles.Add(tilePos);
                }
            }

            return tiles.ToArray();
        }

        /// <summary>
        /// Cycles through living local commanders in ascending id order. For example, with ids 3, 7
        /// and 12 and 7 selected, the next is 12. With 12 selected there is none higher, so the
        /// selection is centred and it wraps to 3. With a map entity selected, the search starts
        /// after the commander stored in it.
        /// </summary>
        public virtual void TrySelectNextIdleCommander()
        {
            if(!CanLocalTeamUseHUD(_facade))
            {
                return;
            }

            List<ICommanderState> allLocalCommanders = _facade.Commanders.All.Where(x => x.TeamId == _facade.Teams.LocalTeamInControl.Id && x.IsAlive).OrderBy(x => x.Id).ToList();

            allLocalCommanders.Sort((p1, p2) => 
            {
                int aliveComp = p2.IsAlive.CompareTo(p1.IsAlive);
                if (aliveComp != 0) return aliveComp;
                return p1.Id.CompareTo(p2.Id);
            });

            if (allLocalCommanders.Count == 0)
            {
                return;
            }

            // A commander still animating is fast-forwarded before switching, but only if there is
            // another commander to switch to.
            if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish && allLocalCommanders.Count > 1)
            {
                FastForwardCommander();
            }

            IMapEntity mapEntity = _selectionHandler.SelectedMapEntity;
            ICommanderState comdr = _selectionHandler.SelectedCommander;
            ICommanderState nextCommander = null;

            if (comdr != null)
            {
                for (int i = 0; i < allLocalCommanders.Count; i++)
                {
                    if (allLocalCommanders[i].Id > comdr.Id)
                    {
                        nextCommander = allLocalCommanders[i];
                        break;
                    }
                }
            }
            else
            {
                ICommanderStorageComponent cmdrStore = mapEntity?.GetComponent<ICommanderStorageComponent>();
                if (cmdrStore != null && cmdrStore.HasStoredCommander)
                {
                    for (int i = 0; i < allLocalCommanders.Count; i++)
                    {
                        if (allLocalCommanders[i].Id > cmdrStore.StoredCommanderId)
                        {
                            nextCommander = allLocalCommanders[i];
                            break;
                        }
                    }
                }
            }

            if (nextCommander == null)
            {
                _actionSignals.OnCenterSelection?.SafeInvoke();
                nextCommander = allLocalCommanders.First();
            }

            // With a single commander that is already selected, the wrap finds it again and no new
            // selection is made.
            if (nextCommander != comdr)
            {
                _selectionHandler.Select(nextCommander, SelectionSource.Hotkey);
            }
        }

        
        /// <summary>
        /// Does nothing while an OS modifier key is held, when the HUD cannot be used, or while a
        /// commander is animating. Towns come first, then settlements, each group sorted by level.
        /// </summary>
        public virtual void TrySelectNextTown()
        {
            if (_inputManager.IsOSFunctionHeld())
            {
                return;
            }
            
            if(!CanLocalTeamUseHUD(_facade) || _stateMachine.CurrentStateType == State.WaitForCommanderToFinish)
            {
                return;
            }

            List<IMapEntity> towns = SortMapEntitiesByLevel(_facade.MapEntities.GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControl.Id, MapEntityCategory.Town).ToList());
            List<IMapEntity> settlements = SortMapEntitiesByLevel(_facade.MapEntities.GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControl.Id, MapEntityCategory.Settlement).ToList());
            
            towns.AddRange(settlements);
            
            if (towns.Count == 0)
            {
                return;
            }

            IMapEntity currentMapEntity = _selectionHandler.SelectedMapEntity;
            IMapEntity nextMapEntity = null;
            
            if (currentMapEntity != null)
            {
                // Selecting the town or settlement after the current one. For example, in the list
                // [A, B, C] with B selected, index 1 becomes 2 and C is picked. With C selected,
                // the index equals the count, so it wraps to A. A selected entity that is not a
                // town or settlement starts at index 0. One not found by FindIndex gives -1, which
                // becomes 0.
                bool isHomeTown = currentMapEntity.Category == MapEntityCategory.Town
                                  || currentMapEntity.Category == MapEntityCategory.Settlement;

                int index = 0;
                if (isHomeTown)
                {
                    index = towns.FindIndex(t => t.Id == currentMapEntity.Id);
                    index++;
                }

                if (index < towns.Count)
                {
                    nextMapEntity = towns[index];
                }
            }

            if (nextMapEntity == null)
            {
                _selectionHandler.Select(towns.First(), SelectionSource.Hotkey);
                return;
            }

            if (nextMapEntity != currentMapEntity)
            {
                _selectionHandler.Select(nextMapEntity, SelectionSource.Hotkey);
            }
        }

        /// <summary>
        /// Returns a new list, leaving the input untouched. It is sorted by the level component
        /// from highest to lowest, with equal levels ordered by ascending id.
        /// </summary>
        private List<IMapEntity> SortMapEntitiesByLevel(List<IMapEntity> entities)
        {
            List<IMapEntity> towns = new List<IMapEntity>();

            foreach (var entity in entities)
            {
                towns.Add(entity);
            }
            
            towns.Sort((t1, t2) =>
            {
                int result = t2.GetComponent<ILevelComponent>().Level.CompareTo(t1.GetComponent<ILevelComponent>().Level);
                if (result == 0)
                {
                    return t1.Id.CompareTo(t2.Id);
                }

                return result;
            });

            return towns;
        }

        /// <summary>
        /// True only on the local team's turn and while the team is fully interactive or
        /// SimTurnLocked. The SelectedCommander update then hides move overlays for the
        /// SimTurnLocked case.
        /// </summary>
        public static bool CanLocalTeamUseHUD(IClientAdventureFacade facade)
        {
            var state = facade.Teams.GetTeamInteractionState(facade.Teams.LocalTeamInControl.Id);
            return (facade.Teams.IsCurrentLocal && (state == TeamInteractionState.FullyInteractive || state == TeamInteractionState.SimTurnLocked));
        }

        /// <summary>
        /// Called from Tick before the state machine updates, and only while a local team is in
        /// control.
        /// </summary>
        protected abstract void OnTick();

        /// <summary>
        /// The map tile the input currently points at, as reported by the concrete controller.
        /// </summary>
        public abstract Vector2 Point { get; }
    }
}
