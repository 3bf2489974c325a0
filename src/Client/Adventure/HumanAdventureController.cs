/*
 * Drives the local player's adventure-map HUD through a state machine whose states the constructor
 * registers with enter, update and exit handlers. Input events and game commands arrive through
 * subscriptions made in Initialize. Screen presses go to the active input module, which fills in
 * the destination, MovementReason and next state and then switches state. Action states issue a
 * facade command or raise an event, and they mostly fall back to SelectedCommander. That state's
 * update moves to WaitForCommanderToFinish while the commander view is busy; once it is idle, the
 * stored reason picks the follow-up trade, attack or interaction state, and turn or menu changes
 * move the machine to WaitingForTurn or MenuSystemOpen and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Unity.Mathematics;
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.Grid;
using Fennelia.Grid.GridShape;
using Fennelia.Grid.Pathfinding;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Utilities;
using Fog;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using static Unity.Mathematics.math;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Handles the HUD that your human team uses during the adventure phase. This includes things like selecting commanders,
    /// selecting map entities, and moving commanders.
    /// </summary>
    public partial class HumanAdventureController :
        IHumanAdventureController,
        IInputReporter,
        IInitializable,
        ITickable,
        IDisposable
    {
        /// <summary>
        /// Means no tile; GetConnectedTiles skips the map entity and commander lookups for it, so
        /// this position ends up as the only tile added.
        /// </summary>
        public static readonly Vector2Int INVALID_TILE_POS = new(-100, -100);

        private const ushort FastForwardEffect = 57;

        [Inject] private readonly IMenuSystem _menuSystem;
        [Inject] private readonly IMapEntityViewManager _mapEntityViewManager;
        [Inject] private readonly ISpecialEffectsManager _effectsManager;
        [Inject] private readonly IGroundSpecialEffectMappings _specialEffectGroundMappings;
        [Inject] private readonly ILocalizationHandler _localizationHandler;
        [Inject] private readonly ICommanderViewManager _commanderViewManager;
        [Inject] private readonly IHUDActionSignals _actionSignals;
        [Inject] private readonly IClientAdventureFacade _facade;
        [Inject] private readonly IInputManager _inputManager;
        [Inject] private readonly ICameraLookup _camera;
        [Inject] private readonly ICameraController _cameraController;
        [Inject] private readonly IAdventureCursorManager _cursorManager;
        [Inject] private readonly IAdventureGridManager _gridManager;
        [Inject] private readonly ISoundManager _soundManager;
        [Inject] private readonly ICartographyConverter _converter;
        [Inject] private readonly IAdventureHighlightManager _highlightManager;
        [Inject] private readonly IAdventurePathManager _pathManager;
        [Inject] private readonly ISelectionHandler _selectionHandler;
        /// <summary>
        /// Exactly one of these two modules is active at a time; RefreshInputModule chooses it from
        /// the input manager's current mode.
        /// </summary>
        [Inject] private readonly GamepadHumanAdventureControllerModule _gamepadInputModule;
        [Inject] private readonly MouseKeyboardHumanAdventureControllerModule _mouseKeyboardInputModule;
        [Inject] protected readonly ISceneLoader _sceneLoader;

        /// <summary>
        /// Raised by InteractWithMapEntity when any validation result carries localized text.
        /// </summary>
        public Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction { get; set; }
        /// <summary>
        /// Raised by HandleCommanderAttackEnter when the battlefield is occupied.
        /// </summary>
        public Action<DeniedMoveReason> OnDeniedMove { get; set; }
        /// <summary>
        /// Receives the selected commander's id when ClearDestination drops its stored destination.
        /// </summary>
        public Action<int> OnDestinationSet { get; set; }
        /// <summary>
        /// Raised when a trade starts with an adjacent commander; the payload flag is true for a
        /// troop trade.
        /// </summary>
        public Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
        public Action<Vector2Int?> OnCursorSelectedTile { get; set; }
        /// <summary>
        /// These explicit facade members expose private fields, so input modules can set the next
        /// state, reason and destinations before they call ChangeState.
        /// </summary>
        StateMachine<State> IHumanAdventureControllerFacade.StateMachine => _stateMachine;
        Vector2Int IHumanAdventureControllerFacade.CurrentDestinationTile { get => _currentDestinationTile; set => _currentDestinationTile = value; }
        bool IHumanAdventureControllerFacade.CanUseScreenInput => CanUseScreenInput;
        MovementReason IHumanAdventureControllerFacade.Reason { get => _reason; set => _reason = value; }
        State IHumanAdventureControllerFacade.NewState { get => _newState; set => _newState = value; }
        Vector2Int IHumanAdventureControllerFacade.InteractDestination { get => _interactDestination; set => _interactDestination = value; }
        /// <summary>
        /// End turn is blocked in four cases: while the adventure menu has traversal input, while
        /// the scene loader is not idle, while a commander is moving, and while a map-entity
        /// interaction is in progress.
        /// </summary>
        public bool CanEndTurn => _inputManager.CurrentInputLevel != InputLevel.AdventureMenuTraversal && _sceneLoader.State == SceneLoaderState.None
                                                                                                        && _stateMachine.CurrentStateType
                                                                                                            is not State.WaitForCommanderToFinish and not State.CommanderMoveToPoint
                                                                                                            and not State.CommanderInteractMapEntity;
        public bool CanInteract => _stateMachine.CurrentStateType != State.WaitForCommanderToFinish;
        /// <summary>
        /// Screen input counts only when the pointer is not over UI and the controller is not
        /// waiting on a commander, showing a menu or waiting for its turn.
        /// </summary>
        private bool CanUseScreenInput => !_inputManager.Screen.Primary.IsOverUI && _stateMachine.CurrentStateType is not State.WaitForCommanderToFinish
                                                                                                                   and not State.MenuSystemOpen
                                                                                                                   and not State.WaitingForTurn;

        /// <summary>
        /// -1 means no target. MarkInteractionStateWithCommander or MarkTradeTroopsWithCommander
        /// sets these, and the attack and trade enter handlers reset them to -1 after use.
        /// </summary>
        private int _idToAttack = -1;
        private int _idToTradeWith = -1;
        private GameObject _groundClickSoundObject;

        /// <summary>
        /// Created on first use and reused as the emitter for ground-click sounds. Unity's
        /// overloaded null check also treats a destroyed object as null, so the emitter is
        /// recreated in that case.
        /// </summary>
        private GameObject GroundClickSoundObject
        {
            get
            {
                if (_groundClickSoundObject == null)
                {
                    _groundClickSoundObject = new GameObject("GroundClickSoundObject");
                }
                return _groundClickSoundObject;
            }
        }

        [Inject]
        public HumanAdventureController()
        {
            // The selection, wait, menu and waiting-for-turn enter handlers set the cursor, path,
            // highlight and grid managers for their state and then notify the active input module.
            _stateMachine = new StateMachine<State>(nameof(HumanAdventureController) + ": Main", true);

			_stateMachine.RegisterState(State.NothingSelected,
			                            HandleNothingSelectedEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.SelectedMapEntity,
			                            HandleSelectedMapEntityEnter,
			                            null,
			                            null);

			// SelectedCommander and WaitForCommanderToFinish are the two states registered with
			// update handlers; both poll the commander view each tick and move on when it starts
			// or stops acting.
			_stateMachine.RegisterState(State.SelectedCommander,
			                            HandleSelectedCommanderEnter,
			                            HandleSelectedCommanderUpdate,
			                            HandleSelectedCommanderExit);

			_stateMachine.RegisterState(State.CommanderMoveToPoint,
			                            HandleCommanderMoveToPointEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.CommanderInteractMapEntity,
			                            HandleCommanderInteractMapEntityEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.CommanderTrade,
			                            HandleCommanderTradeEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.CommanderTradeTroops,
			                            HandleCommanderTradeTroopsEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.CommanderAttack,
			                            HandleCommanderAttackEnter,
			                            null,
			                            null);

			_stateMachine.RegisterState(State.WaitForCommanderToFinish,
			                            HandleWaitForCommanderToFinishEnter,
			                            HandleWaitForCommanderToFinishUpdate,
			                            HandleWaitForCommanderToFinishExit);

            _stateMachine.RegisterState(State.MenuSystemOpen,
                HandleMenuSystemOpenEnter,
                null,
                HandleMenuSystemOpenExit
            );
            
            _stateMachine.RegisterState(State.WaitingForTurn,
                HandleWaitingForTurnEnter,
                null,
                null
            );
        }

        /// <summary>
        /// Called once by Zenject after injection. Controller must be set on both modules before
        /// RefreshInputModule activates one. The initial ChangeState comes last because
        /// HandleNothingSelectedEnter calls into _currentInputModule, which stays null until
        /// RefreshInputModule has run.
        /// </summary>
        public void Initialize()
        {
            _gamepadInputModule.Controller = this;
            _mouseKeyboardInputModule.Controller = this;

            _selectionHandler.OnCommanderChanged += HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged += HandleSelectedMapEntityChanged;

            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnForceInteractWithMapEntity += HandleForceInteractWithMapEntity;
            _facade.Commands.OnBattleHidden += HandleBattleHidden;
            _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _facade.Commands.OnTurnQueueUpdated += HandleTurnStyleChanged;
            // Hotkeys: cycle idle commanders, cycle towns and settlements, and resume the stored
            // destination (or fast-forward a commander that is acting).
            _inputManager.AddInputCallback(InputActions.Adventure.NextCommander, TrySelectNextIdleCommander);
            _inputManager.AddInputCallback(InputActions.Adventure.NextTown, TrySelectNextTown);
            _inputManager.AddInputCallback(InputActions.Adventure.MoveToDestination, HandleHotkeyMoveToDestination);

            // Switching between gamepad and mouse/keyboard mid-game swaps the active module.
            _inputManager.OnControlsChanged += RefreshInputModule;
            _menuSystem.OnMenuOpen += RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed += RegisterMenuSystemClosed;
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
            _inputManager.Screen.Primary.OnStart += HandlePrimaryInputStart;
            _inputManager.Screen.Primary.OnClick += HandlePrimaryInputClick;
            _inputManager.Screen.Secondary.OnStart += HandleSecondaryInputStart;
            _inputManager.Screen.Secondary.OnEnd += HandleSecondaryInputEnded;

            _actionSignals.OnMoveToDestination += HandleMoveToDestination;

            RefreshInputModule();

            _stateMachine.ChangeState(State.NothingSelected);
        }

        /// <summary>
        /// Deactivates the module first so it stops reacting, then removes the event subscriptions
        /// made in Initialize.
        /// </summary>
        public void Dispose()
        {
            _currentInputModule?.SetActive(false);
            _currentInputModule = null;

            _selectionHandler.OnCommanderChanged -= HandleSelectedCommanderChanged;
            _selectionHandler.OnMapEntityChanged -= HandleSelectedMapEntityChanged;

            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnForceInteractWithMapEntity -= HandleForceInteractWithMapEntity;
            _facade.Commands.OnBattleHidden -= HandleBattleHidden;
            _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _facade.Commands.OnTurnQueueUpdated -= HandleTurnStyleChanged;
            _inputManager.Unregister(this);

            _menuSystem.OnMenuOpen -= RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed -= RegisterMenuSystemClosed;
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            _inputManager.Screen.Primary.OnStart -= HandlePrimaryInputStart;
            _inputManager.Screen.Primary.OnClick -= HandlePrimaryInputClick;
            _inputManager.Screen.Secondary.OnStart -= HandleSecondaryInputStart;
            _inputManager.Screen.Secondary.OnEnd -= HandleSecondaryInputEnded;
            _inputManager.OnControlsChanged -= RefreshInputModule;

            _actionSignals.OnMoveToDestination -= HandleMoveToDestination;
        }

        /// <summary>
        /// Picks the gamepad module in gamepad mode, otherwise the mouse/keyboard module. A
        /// repeated call with the same mode returns early, so the module is not deactivated and
        /// reactivated. Otherwise the old module is turned off before the new one is turned on.
        /// </summary>
        private void RefreshInputModule()
        {
            var newModule = _inputManager.CurrentInputMode == InputMode.Gamepad
                                ? (AbstractInputModule)_gamepadInputModule
                                : _mouseKeyboardInputModule;
            if (ReferenceEquals(_currentInputModule, newModule))
            {
                return;
            }
            _currentInputModule?.SetActive(false);
            _currentInputModule = newModule;
            _currentInputModule.SetActive(true);
        }

        /// <summary>
        /// After a battle closes, the selected commander's stored destination is dropped; the null
        /// check matters because ClearDestination dereferences the selected commander.
        /// </summary>
        private void HandleBattleHidden(int attackerTeamId, int defenderTeamId)
        {
            if (_selectionHandler.SelectedCommander != null)
            {
                ClearDestination();
            }
        }

        private void HandleNewTurn(OnNewTurnPayload payload) => UpdateCurrentTurnState();

        private void HandleRoundDataUpdated(OnRoundDataUpdated obj) => UpdateCurrentTurnState();
        
        /// <summary>
        /// Updates the state of the HUD based on the current game state. I.E., Player's turn or another player's turn.
        /// </summary>
        private void UpdateCurrentTurnState()
        {
            // Flags a movement-range refresh. HandleSelectedCommanderUpdate performs it once more
            // than 0.1 s have passed since SelectedCommander was last entered.
            _shouldForceUpdateMovementRange = true;
            // When the local team may act, the state follows the selection: commander first, then
            // map entity, then nothing. Otherwise WaitingForTurn is requested, but only if it is
            // not already the current state.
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

        private void HandleTurnStyleChanged(OnTurnQueueUpdatedPayload a) => UpdateCurrentTurnState();

        private void HandlePrimaryInputStart()
        {
            _currentInputModule.HandlePrimaryInputStart();
        }

        private void HandlePrimaryInputClick()
        {
            _currentInputModule.HandlePrimaryInputClick();
        }
        
        /// <summary>
        /// Requires a selected commander, which is dereferenced without a check. Drops the
        /// commander's stored destination, passes its id to listeners, and returns the path display
        /// to the plain selected-commander view.
        /// </summary>
        public void ClearDestination()
        {
            _soundManager.PostEvent("Adventure_Movement_ClearDestination");
            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
            OnDestinationSet?.SafeInvoke(_selectionHandler.SelectedCommander.Id);
            _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
        }

        /// <summary>
        /// Acts only for commanders of teams that are neither remote nor AI, and only when both the
        /// commander and the map entity resolve on this client.
        /// </summary>
        private void HandleForceInteractWithMapEntity(ForceInteractMapEntityCommand.Response response)
        {
            var commander = _facade.Commanders.Get(response.CommanderId);
            var mapEntity = _facade.MapEntities.Get(response.MapEntityId) as IClientMapEntity;

            // Picks the first of the entity's calculated interaction points that neighbours the
            // commander. If no point does, or the entity has no interactable component, the
            // entity's own position is used.
            Vector2Int GetNeighbouringInteractionPoint()
            {
                var interactionPoint = mapEntity.Position;
                if (mapEntity.TryGetComponent<IInteractableComponent>(out var interactableComponent))
                {
                    foreach (var point in interactableComponent.CalculatedInteractionPoints)
                    {
                        if (_facade.Level.AreNeighbors(commander.Position.ToInt2(), point.ToInt2()))
                        {
                            interactionPoint = point;
                            break;
                        }
                    }
                }
                return interactionPoint;
            }

            // This check runs before the local function is called, because that function
            // dereferences both commander and mapEntity.
            if (commander == null || mapEntity == null || _facade.Teams.GetIsRemoteOrAI(commander.TeamId))
            {
                return;
            }

            InteractWithMapEntity(response.CommanderId, mapEntity, GetNeighbouringInteractionPoint());
        }

        /// <summary>
        /// Does nothing while no local team is in control. The input module ticks first, then the
        /// state machine runs the current state's update handler.
        /// </summary>
        public void Tick()
        {
            if (_stateMachine == null || _facade.Teams.LocalTeamInControl == null)
            {
                return;
            }

            _currentInputModule.OnTick();
            _stateMachine.Update();
        }

        /// <summary>
        /// Called when a menu opens; MenuSystemOpen clears the map overlays and tells the input
        /// module.
        /// </summary>
        public void DisableController()
        {
            _stateMachine.ChangeState(State.MenuSystemOpen);
        }

        /// <summary>
        /// Returns to the state that matches the current selection, checking the commander first,
        /// then the map entity.
        /// </summary>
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
        
        /// <summary>
        /// Plays the ground-click sound and effect at the primary pointer's current screen
        /// position.
        /// </summary>
        public void PlayClickOnGroundSpecialEffect()
        {
            PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
        }
        
        /// <summary>
        /// Raycasts from the camera through the screen point onto the map; if the ray hits nothing,
        /// no sound or effect plays. The hit point is converted to a tile so its ground type can be
        /// looked up.
        /// </summary>
        public void PlayClickOnGroundSpecialEffect(Vector2 screenPos)
        {
            if (_converter.Raycast(
                    _camera.GetBrainCamera().ScreenPointToRay(screenPos),
                    out var worldPos
                ) is false)
            {
                return;
            }
            var tilePos = _converter.WorldToPoint(worldPos).ToVector2Int();
            PlayClickOnGroundSpecialEffect(tilePos, worldPos);
        }

        /// <summary>
        /// The world position comes from the tile through the converter, so the effect lands on the
        /// tile's computed position rather than on an exact click point.
        /// </summary>
        public void PlayClickOnGroundSpecialEffect(Vector2Int tilePos)
        {
            Vector3 worldPos = _converter.PointToWorld(tilePos.ToInt2(), -1);
            PlayClickOnGroundSpecialEffect(tilePos, worldPos);
        }

        /// <summary>
        /// The effect key and the sound switch both come from the ground at the tile. The sound
        /// object is moved to the world position first so the event plays there.
        /// </summary>
        private void PlayClickOnGroundSpecialEffect(Vector2Int tilePos, Vector3 worldPos)
        {
            var effectKey = _facade.Level.GetGroundSpecialEffectKey(tilePos);
            GroundClickSoundObject.transform.position = worldPos;

            var soundKey = _facade.Level.GetGroundSoundKey(tilePos);
            _soundManager.SetSwitch("GroundType", soundKey, GroundClickSoundObject);
            _soundManager.PostEvent("Adventure_ClickOnGround", GroundClickSoundObject);
            // The last argument is a random bool: Random.Range with int bounds excludes the
            // maximum, so it yields 0 or 1 and each value has an even chance.
            _effectsManager.Apply((ushort)_specialEffectGroundMappings.GetAdventureEffect(effectKey),
                                  new WorldPositionSpecialEffectTarget(worldPos),
                                  UnityEngine.Random.Range(0, 2) > 0
                                 );
        }

        /// <summary>
        /// Relies on _commanderView having been set by HandleSelectedCommanderEnter. While the view
        /// is moving, the path display tracks the move to _movementDestination and ends at
        /// _interactDestination for an interaction move. Otherwise paths and highlights are hidden.
        /// </summary>
        private void HandleWaitForCommanderToFinishEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);

            if (_commanderView.LatestViewState == CommanderViewStateType.Move)
            {
                _cursorManager.SetState(AdventureCursorManager.State.Waiting);
                _pathManager.SetCommanderIsMoving(_movementDestination,
                                                  _reason == MovementReason.Interact
                                                      ? _interactDestination
                                                      : _movementDestination);
                _highlightManager.SetCommanderIsMoving();
            }
            else
            {
                _pathManager.SetState(AdventurePathManager.State.None);
                _highlightManager.SetState(AdventureHighlightManager.State.None);
            }

            _gridManager.SetState(AdventureGridManager.State.None);

            _currentInputModule.HandleWaitForCommanderToFinishEnter();
        }

        /// <summary>
        /// A null selected commander is ignored by FastForwardCommander.
        /// </summary>
        public void FastForwardSelectedCommander(bool playSound)
        {
            FastForwardCommander(_selectionHandler.SelectedCommander, playSound);
        }

        /// <summary>
        /// Snaps the commander's view to idle when a view controller exists, then plays the
        /// fast-forward effect on its view lookup. The hotkey path passes true for sound, and a
        /// deselection during a move passes false.
        /// </summary>
        public void FastForwardCommander(ICommanderState commander, bool playSound)
        {
            if (commander == null)
            {
                return;
            }

            if (playSound)
            {
                _soundManager.PostEvent("Adventure_FastForwardWielder");
            }

            _commanderViewManager.GetViewController(commander.Id)?.SetAsIdle();
            var view = _commanderViewManager.GetViewLookup(commander.Id);
            if (view != null)
            {
                _effectsManager.Apply(FastForwardEffect, view, false);
            }
        }

        private void HandleSecondaryInputStart()
        {
            _currentInputModule.HandleSecondaryInputStart();
        }

        private void HandleSecondaryInputEnded()
        {
            _currentInputModule.HandleSecondaryInputEnded();
        }

        /// <summary>
        /// Only records the intent in _reason, _newState and the target id; the caller makes the
        /// state change. A same-team commander means trade, a non-partner commander means attack,
        /// and a partner commander means a plain move. A distant trade or attack target first gets
        /// CommanderMoveToPoint, and the stored reason then picks the trade or attack once the move
        /// finishes.
        /// </summary>
        public void MarkInteractionStateWithCommander(ICommanderState commanderAtPoint, bool areNeighbours)
        {

            if (_selectionHandler.SelectedCommander.TeamId == commanderAtPoint.TeamId)
            {
                _idToTradeWith = commanderAtPoint.Id;
                _reason = MovementReason.Trade;
                _newState = areNeighbours ? State.CommanderTrade : State.CommanderMoveToPoint;
                return;
            }

            if (_facade.Teams.IsInPartnership(_selectionHandler.SelectedCommander.TeamId, commanderAtPoint.TeamId) is false)
            {
                _idToAttack = commanderAtPoint.Id;

                _reason = MovementReason.Attack;
                _newState = areNeighbours ? State.CommanderAttack : State.CommanderMoveToPoint;
                return;
            }

            if (_facade.Teams.IsInPartnership(_selectionHandler.SelectedCommander.TeamId, commanderAtPoint.TeamId))
            {
                _reason = MovementReason.Explore;
                _newState = State.CommanderMoveToPoint;
            }
        }
        /// <summary>
        /// Troop trades apply only to a commander of the same team; for any other commander the
        /// fields stay unchanged.
        /// </summary>
        public void MarkTradeTroopsWithCommander(ICommanderState commanderAtPoint, bool areNeighbours)
        {
            if (_selectionHandler.SelectedCommander.TeamId == commanderAtPoint.TeamId)
            {
                _idToTradeWith = commanderAtPoint.Id;
                _reason = MovementReason.TradeTroops;
                _newState = areNeighbours ? State.CommanderTradeTroops : State.CommanderMoveToPoint;
            }
        }

        /// <summary>
        /// With nothing selected, overlays and the cursor are cleared, but the grid still shows
        /// hover.
        /// </summary>
        private void HandleNothingSelectedEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);
            _pathManager.SetState(AdventurePathManager.State.None);
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.Hover);
            _currentInputModule.HandleNothingSelectedEnter();
        }

        /// <summary>
        /// Caches the selected commander's view for the update handlers, shows the selection
        /// overlays, and records the entry time used by the delayed movement-range refresh.
        /// </summary>
        private void HandleSelectedCommanderEnter()
        {
            _commanderView = _commanderViewManager.GetViewLookup(_selectionHandler.SelectedCommander.Id);

            _highlightManager.SetState(AdventureHighlightManager.State.SelectedCommander);
            _pathManager.SetState(AdventurePathManager.State.SelectedCommander);
            _cursorManager.SetState(AdventureCursorManager.State.SelectedCommander);
            _gridManager.SetState(AdventureGridManager.State.Hover);
            _startTimeSelectedCommander = Time.time;

            var selected = _selectionHandler.SelectedCommander;
            // A stored destination equal to the current position has been reached, so it is
            // cleared; for example, a commander at (4,7) with destination (4,7) loses it on
            // selection.
            if (selected is
                {
                    Destination:
                    {
                        HasDestination: true
                    }
                } && selected.Position == selected.Destination.Destination)
            {
                selected.Destination.HasDestination = false;
            }

            _currentInputModule.HandleSelectedCommanderEnter();
        }

        private void HandleSelectedCommanderUpdate()
        {
            // Example: the state is entered at Time.time 10.00 with the flag set. A frame at 10.05
            // does nothing, and the first frame after 10.10 recalculates the range and clears the
            // flag.
            if (_shouldForceUpdateMovementRange && Time.time - _startTimeSelectedCommander > _forceUpdateMovementRangeDelay)
            {
                _gridManager.SetMovementRange();
                _shouldForceUpdateMovementRange = false;
            }

            // Re-checks the cursor range only when the hovered destination tile changes.
            if (_previousDestinationTile != _currentDestinationTile)
            {
                _gridManager.CheckCursorInRange();
                _previousDestinationTile = _currentDestinationTile;
            }

            // A view that is not Idle hands control to WaitForCommanderToFinish. Once the view is
            // idle again, the resume-from-destination flag is cleared.
            if (_commanderView is not null && _commanderView.LatestViewState != CommanderViewStateType.Idle)
            {
                _stateMachine.ChangeState(State.WaitForCommanderToFinish);
            }
            else
            {
                if (_calledFromMoveToDestination)
                {
                    _calledFromMoveToDestination = false;
                }
            }
        }

        /// <summary>
        /// The movement range is shown only while a commander is selected, so leaving the state
        /// clears it.
        /// </summary>
        private void HandleSelectedCommanderExit()
        {
            _gridManager.ClearMovementRange();
        }

        /// <summary>
        /// The overlays switch to map-entity selection even when the selection is null; in that
        /// case the entity is not marked selected and the input module is not notified.
        /// </summary>
        private void HandleSelectedMapEntityEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.SelectedMapEntity);
            _pathManager.SetState(AdventurePathManager.State.SelectedMapEntity);
            _cursorManager.SetState(AdventureCursorManager.State.SelectedMapEntity);
            _gridManager.SetState(AdventureGridManager.State.Hover);

            if (_selectionHandler.SelectedMapEntity == null)
            {
                return;
            }

            ((IClientMapEntity)_selectionHandler.SelectedMapEntity).Select(_facade.Teams.LocalTeamInControlId, out _);

            _currentInputModule.HandleSelectedMapEntityEnter();
        }

        /// <summary>
        /// Moves the selected commander as far toward the target as its remaining moves allow. The
        /// state then always returns to SelectedCommander, whose update switches to waiting while
        /// the commander walks. An invalid path skips the move and plays no sound.
        /// </summary>
        private void HandleCommanderMoveToPointEnter()
        {
            _gridManager.ClearMovementRange();

            // A resumed order uses the commander's saved destination; a fresh order uses the tile
            // the input module chose.
            var destination = _calledFromMoveToDestination ? _selectionHandler.SelectedCommander.Destination.Destination : _currentDestinationTile;
            var start = _selectionHandler.SelectedCommander.Position;

            var fullPath = _facade.Level.PointsInPath(_facade.Teams.LocalTeamInControlId, start, destination);
            if (fullPath.GetIsValid())
            {
                // Example: heading from (2,2) toward (8,2), a returned point of (6,2) differs from
                // the target. For a fresh order, (8,2) is then saved as the commander's
                // destination while the move goes to (6,2).
                var closestPoint = _facade.Level.GetClosestReachablePoint(_facade.Teams.LocalTeamInControlId, start, fullPath, _selectionHandler.SelectedCommander.MovesLeft);
                var newDestination = new Vector2Int(closestPoint.point.x, closestPoint.point.y);

                var moveState = _facade.Commands.CanMove(_selectionHandler.SelectedCommander.Id, newDestination);
                // A move is sent only when the commander would actually leave its tile and the
                // facade allows the move.
                if (newDestination != start && moveState)
                {
                    // When resuming, the camera follows to the reachable point, and the saved
                    // destination is cleared if that point is the saved destination itself.
                    if (_calledFromMoveToDestination)
                    {
                        _cameraController.MoveToPosition(_converter.PointToWorld(newDestination.ToInt2(), -1), false, Vector3.zero, false);
                        if (newDestination == _selectionHandler.SelectedCommander.Destination.Destination)
                        {
                            _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                        }
                    }
                    else if (newDestination == destination)
                    {
                        _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                    }
                    else
                    {
                        // Partial move: the chosen tile stays saved, so MoveToDestination can
                        // continue toward it later.
                        _selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
                    }

                    _movementDestination = newDestination;
                    _soundManager.PostEvent("Adventure_ConfirmWielderMove");
                    _facade.Commands.Move(_selectionHandler.SelectedCommander.Id, newDestination);
                }
                else
                {
                    // No move is possible. A fresh order still clears or saves the destination as
                    // above before the cannot-move sound plays, while a resumed order keeps its
                    // saved destination.
                    if (_calledFromMoveToDestination == false && newDestination == destination)
                    {
                        _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                    }
                    else if (_calledFromMoveToDestination == false)
                    {
                        _selectionHandler.SelectedCommander.Destination.Set(_currentDestinationTile);
                    }
                    _soundManager.PostEvent("Adventure_WielderCannotMove");
                }
            }
            
            _stateMachine.ChangeState(State.SelectedCommander);
        }

        /// <summary>
        /// Interacts only if the commander now stands beside the target with an allowed elevation
        /// step and the tile is still an interaction point. Either way the state returns to
        /// SelectedCommander, and the reason resets to Explore.
        /// </summary>
        private void HandleCommanderInteractMapEntityEnter()
        {
            if (_facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, _interactDestination) &&
                _facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControlId, _interactDestination))
            {
                InteractWithMapEntity(_selectionHandler.SelectedCommander.Id,
                                      _facade.MapEntities.GetAt<IClientMapEntity>(_facade.Teams.LocalTeamInControlId, _interactDestination),
                                      _interactDestination);
                _selectionHandler.SelectedCommander.Destination.HasDestination = false;
            }

            _stateMachine.ChangeState(State.SelectedCommander);
            _reason = MovementReason.Explore;
        }
        
        /// <summary>
        /// Starts a trade only if the target commander still exists and is a neighbour. In that
        /// case the state stays CommanderTrade and OnTradeInitiated listeners take over; otherwise
        /// it falls back to SelectedCommander. The target id and reason are reset either way.
        /// </summary>
        private void HandleCommanderTradeEnter()
        {
            var tradePartner = false;

            if (_idToTradeWith != -1)
            {
                var commanderTarget = _facade.Commanders.Get(_idToTradeWith);

                if (commanderTarget != null)
                {
                    tradePartner = _facade.Level.AreNeighbors(_selectionHandler.SelectedCommander.Position, commanderTarget.Position);
                }
            }

            if (tradePartner)
            {
                var paylaod = new TradeInitiatedPayload(_selectionHandler.SelectedCommander.Id, _idToTradeWith, false);
                OnTradeInitiated?.SafeInvoke(paylaod);
            }
            else
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }

            _idToTradeWith = -1;
            _reason = MovementReason.Explore;
        }

        /// <summary>
        /// Same flow as HandleCommanderTradeEnter, except that the payload flag is true to mark a
        /// troop trade.
        /// </summary>
        private void HandleCommanderTradeTroopsEnter()
        {
            var tradePartner = false;

            if (_idToTradeWith != -1)
            {
                var commanderTarget = _facade.Commanders.Get(_idToTradeWith);

                if (commanderTarget != null)
                {
                    tradePartner = _facade.Level.AreNeighbors(_selectionHandler.SelectedCommander.Position, commanderTarget.Position);
                }
            }

            if (tradePartner)
            {
                var paylaod = new TradeInitiatedPayload(_selectionHandler.SelectedCommander.Id, _idToTradeWith, true);
                OnTradeInitiated?.SafeInvoke(paylaod);
            }
            else
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }

            _idToTradeWith = -1;
            _reason = MovementReason.Explore;
        }

        /// <summary>
        /// Sends the attack order for the stored target unless the battlefield is occupied; in that
        /// case a denied sound and event are raised instead. Target and reason are reset, and the
        /// state returns to SelectedCommander in every case.
        /// </summary>
        private void HandleCommanderAttackEnter()
        {
            if (_idToAttack != -1)
            {
                if (_facade.Teams.IsBattlefieldOccupied())
                {
                    _soundManager.PostEvent("Adventure_WielderCannotMove_SimTurnsLocked");
                    OnDeniedMove?.SafeInvoke(DeniedMoveReason.BattlefieldIsOccupied);
                }
                else
                {
                    // The saved destination is cleared only when the target stands on one of the
                    // eight surrounding tiles; a distant target leaves it in place.
                    if (VectorExtensions.NeighboursRelativeEight.Any(x =>
                        {
                            var p = _selectionHandler.SelectedCommander.Position + x;
                            var commanderAtPoint = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, p);
                            return commanderAtPoint != null && commanderAtPoint.Id == _idToAttack;
                        }))
                    {
                        _selectionHandler.SelectedCommander.Destination.HasDestination = false;
                    }

                    _facade.Commands.Attack(_selectionHandler.SelectedCommander.Id, _idToAttack, AttackCommanderCommand.FightOrFlightHandling.NoDecisionMade);
                }
            }

            _idToAttack = -1;
            _reason = MovementReason.Explore;

            _stateMachine.ChangeState(State.SelectedCommander);
        }

        /// <summary>
        /// Polls every tick while the commander view is busy. Once the view is idle, a reason other
        /// than Explore selects the follow-up action state. Explore returns to SelectedCommander,
        /// or to NothingSelected when no view was cached.
        /// </summary>
        private void HandleWaitForCommanderToFinishUpdate()
        {
            if (_commanderView is not null && _commanderView.LatestViewState != CommanderViewStateType.Idle)
            {
                return;
            }

            var newState = _commanderView is not null ? State.SelectedCommander : State.NothingSelected;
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

        /// <summary>
        /// Clears the waiting cursor and grid that the enter handler set.
        /// </summary>
        private void HandleWaitForCommanderToFinishExit()
        {
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.None);

            _currentInputModule.HandleWaitForCommanderToFinishExit();
        }

        /// <summary>
        /// Ignored while waiting for the turn. Otherwise the state follows the new map entity, then
        /// the selected commander, then nothing.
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

        /// <summary>
        /// Ignored while waiting for the turn. If the selection changes while a commander is
        /// acting, the deselected commander is fast-forwarded without sound. A null new commander
        /// leaves the state alone while a map entity is still selected.
        /// </summary>
        private void HandleSelectedCommanderChanged(CommanderChangedPayload payload)
        {
            if (_stateMachine.CurrentStateType == State.WaitingForTurn)
            {
                return;
            }
            if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish && payload.DeselectedCommander != null)
            {
                FastForwardCommander(payload.DeselectedCommander, false);
            }

            if (payload.SelectedCommander != null)
            {
                _stateMachine.ChangeState(State.SelectedCommander);
            }
            else if (_selectionHandler.SelectedMapEntity == null)
            {
                _stateMachine.ChangeState(State.NothingSelected);
            }
        }

        /// <summary>
        /// Hides all overlays and the cursor while a menu is open.
        /// </summary>
        private void HandleMenuSystemOpenEnter()
        {
            _highlightManager.SetState(AdventureHighlightManager.State.None);
            _pathManager.SetState(AdventurePathManager.State.None);
            _cursorManager.SetState(AdventureCursorManager.State.None);
            _gridManager.SetState(AdventureGridManager.State.None);

            _currentInputModule.HandleMenuSystemOpenEnter();
        }

        private void HandleMenuSystemOpenExit()
        {
            _currentInputModule.HandleMenuSystemOpenExit();
        }

        private void RegisterMenuSystemOpened()
        {
            DisableController();
        }

        /// <summary>
        /// Re-enabled only on a local team's turn. Otherwise the controller stays in MenuSystemOpen
        /// until a turn, round or queue update calls UpdateCurrentTurnState.
        /// </summary>
        private void RegisterMenuSystemClosed()
        {
            if (_facade.Teams.IsCurrentLocal)
            {
                EnableController();
            }
        }


        /// <summary>
        /// A stopped move drops the pending reason, so WaitForCommanderToFinishUpdate returns to
        /// plain selection instead of starting the trade, attack or interaction.
        /// </summary>
        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            if (payload.wasStopped)
            {
                _reason = MovementReason.Explore;
            }
        }

        /// <summary>
        /// Ignored while a menu is open unless the team is fully interactive. If pressed while a
        /// commander is acting, it fast-forwards that commander with sound instead of issuing a new
        /// move.
        /// </summary>
        private void HandleHotkeyMoveToDestination()
        {
            var teamState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId);
            if (_stateMachine.CurrentStateType == State.MenuSystemOpen && teamState != TeamInteractionState.FullyInteractive)
            {
                return;
            }

            if (_stateMachine.CurrentStateType == State.WaitForCommanderToFinish)
            {
                FastForwardSelectedCommander(true);
                return;
            }

            HandleMoveToDestination();
        }

        /// <summary>
        /// Resumes the stored destination. The neighbour check and the target commander lookup both
        /// use the stored destination.
        /// </summary>
        private void HandleMoveToDestination()
        {
            var commander = _selectionHandler.SelectedCommander;
            if (commander == null)
            {
                return;
            }
            if (!commander.Destination.HasDestination)
            {
                return;
            }
            // This is the default for a target tile with neither a commander nor an interaction
            // point; the branches below may replace it.
            _newState = State.CommanderMoveToPoint;

            // Adjacency decides whether the action can start at once or needs a move first.
            var areNeighbours = _facade.Level.AreNeighboursWithValidElevationDifference(_selectionHandler.SelectedCommander.Position, commander.Destination.Destination);
            var targetCommander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, commander.Destination.Destination);

            if (targetCommander != null)
            {
                MarkInteractionStateWithCommander(targetCommander, areNeighbours);
            }
            else if (_facade.MapEntities.IsInteractionPoint(_facade.Teams.LocalTeamInControlId, commander.Destination.Destination))
            {
                // Both destinations are set to the interaction tile, so the waiting path ends
                // there; the camera is moved to include that tile.
                _interactDestination = commander.Destination.Destination;
                _movementDestination = commander.Destination.Destination;
                _reason = MovementReason.Interact;
                _cameraController.MoveToIncludePosition(_converter.PointToWorld(_interactDestination.ToInt2(), -1), false);
                _newState = areNeighbours ? State.CommanderInteractMapEntity : State.CommanderMoveToPoint;
            }
            else
            {
                _reason = MovementReason.Explore;
                _movementDestination = commander.Destination.Destination;
            }

            // Makes HandleCommanderMoveToPointEnter use the saved destination and pan the camera;
            // HandleSelectedCommanderUpdate clears the flag once the commander is idle.
            _calledFromMoveToDestination = true;
            _stateMachine.ChangeState(_newState);
        }

        /// <summary>
        /// Invokes the HUD's end-turn toggle when a listener is attached.
        /// </summary>
        private void TryPerformEndTurn()
        {
            _actionSignals.TryToggleEndTurn?.Invoke();
        }

        /// <summary>
        /// Shows the waiting-for-turn variants of the cursor, grid, path and highlight.
        /// </summary>
        private void HandleWaitingForTurnEnter()
        {
            _cursorManager.SetState(AdventureCursorManager.State.WaitingForTurn);
            _gridManager.SetState(AdventureGridManager.State.WaitingForTurn);
            _pathManager.SetState(AdventurePathManager.State.WaitingForTurn);
            _highlightManager.SetState(AdventureHighlightManager.State.WaitingForTurn);

            _currentInputModule.HandleWaitingForTurnEnter();
        }

        /// <summary>
        /// Runs the interaction and walks its validation results. Each result with a localization
        /// key adds a translated line, and the smaller notification is used only if every such
        /// result asks for it. Example: results A (smaller) and B (not smaller) give two lines of
        /// text and a regular notification.
        /// </summary>
        private void InteractWithMapEntity(int commanderId, IClientMapEntity entity, Vector2Int interactDestination)
        {
            entity.Interact(commanderId, interactDestination, out var validationResults);

            var validationText = string.Empty;
            var useSmallerNotification = true;

            foreach (var validationResult in validationResults)
            {
                if (string.IsNullOrEmpty(validationResult.LocalizationKey) is false)
                {
                    validationText += _localizationHandler.GetText(validationResult.LocalizationKey) + "\n";
                    useSmallerNotification &= validationResult.UseSmallerNotification;
                }
                // A result's sound plays on the entity's view object, and only when that view
                // exists.
                if (string.IsNullOrEmpty(validationResult.SoundKey) == false && _mapEntityViewManager.HasView(entity.Id))
                {
                    _soundManager.PostEvent(validationResult.SoundKey, _mapEntityViewManager.GetView(entity.Id).WorldTransform.MonoTransform.gameObject);
                }
            }

            // Any collected text is reported as a denied interaction, together with the entity's
            // localized name and all the lines.
            if (string.IsNullOrEmpty(validationText) is false)
            {
                OnDeniedEntityInteraction?.SafeInvoke(new OnDeniedEntityInteractionPayload(entity.Id,
                                                                                            commanderId,
                                                                                            _localizationHandler.GetText(entity.NameKey),
                                                                                            validationText,
                                                                                            useSmallerNotification));
            }

            // The saved destination is cleared after every attempt, whether it was refused or not.
            if (_selectionHandler.SelectedCommander is { Destination: { HasDestination: true } })
            {
                _selectionHandler.SelectedCommander.Destination.HasDestination = false;
            }
        }


        /// <summary>
        /// Overload that discards the entity and commander it finds.
        /// </summary>
        private void GetConnectedTiles(Vector2Int tilePos, List<Vector2Int> tiles)
            => GetConnectedTiles(tilePos, tiles, out _, out _);
        /// <summary>
        /// Appends to tiles, without clearing it, the tiles to highlight for a hovered point, and
        /// reports what stands there. An empty tile adds itself. A map entity adds its calculated
        /// interaction points if it defines local ones, otherwise the tile. A non-partner commander
        /// adds its zone-of-control points and returns, while a partner commander adds the tile; a
        /// tile holding both an entity and a commander gets both contributions.
        /// </summary>
        public void GetConnectedTiles(
            Vector2Int tilePos,
            List<Vector2Int> tiles,
            out IMapEntity mapEntityAtPosition,
            out ICommanderState commanderAtPosition)
        {
            mapEntityAtPosition = tilePos == INVALID_TILE_POS ? null : _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, tilePos);
            commanderAtPosition = tilePos == INVALID_TILE_POS ? null : _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, tilePos);
            if (commanderAtPosition is null && mapEntityAtPosition is null)
            {
                tiles.Add(tilePos);
                return;
            }

            //we are hovering over an entity
            if (mapEntityAtPosition != null)
            {
                var interactableComponent = mapEntityAtPosition.GetComponent<IInteractableComponent>();
                if (interactableComponent is not null && interactableComponent.LocalInteractionPoints.Length != 0)
                {
                    tiles.AddRange(interactableComponent.CalculatedInteractionPoints);
                }
                else
                {
                    tiles.Add(tilePos);
                }
            }

            //hovering over a commander
            if (commanderAtPosition != null)
            {
                // With no local team in control, -1 is used as the team id for the partnership
                // check.
                var localTeamId = _facade.Teams.LocalTeamInControl?.Id ?? -1;
                if (_facade.Teams.IsInPartnership(commanderAtPosition.TeamId, localTeamId) is false)
                {
                    _facade.Commanders.GetZoneOfControlPoints(_facade.Teams.LocalTeamInControlId, commanderAtPosition.Id)
                           .ForEach(x =>
                            {
                                tiles.Add(x.ToVector2Int());
                            });
                    return;
                }
                //show normal if is partner
                tiles.Add(tilePos);
            }
            
        }

        /// <summary>
        /// Cycles through living local commanders in ascending id order. Example: with ids 3, 5 and
        /// 9 and 5 selected, 9 is chosen; with 9 selected nothing is higher, so the selection is
        /// centered and wraps to 3. With a map entity selected instead, the commander stored in it
        /// is the starting point; with neither, the first commander is chosen.
        /// </summary>
        public void TrySelectNextIdleCommander()
        {
            if (!CanLocalTeamUseHUD(_facade))
            {
                return;
            }

            var sortedCommanders = _facade.Commanders.All.Where(x => x.TeamId == _facade.Teams.LocalTeamInControlId && x.IsAlive).OrderBy(x => x.Id).ToList();
            // Orders alive commanders before dead ones, then by ascending id.
            sortedCommanders.Sort((p1, p2) =>
            {
                //Sort alive first
                var comparison = p2.IsAlive.CompareTo(p1.IsAlive);
                if (comparison != 0)
                {
                    return comparison;
                }
                
                return p1.Id.CompareTo(p2.Id);
            });

            if (sortedCommanders.Count == 0)
            {
                return;
            }

            IMapEntity currentMapEntity = _selectionHandler.SelectedMapEntity;
            ICommanderState currentCommander = _selectionHandler.SelectedCommander;
            ICommanderState target = null;

            if (currentCommander != null)
            {
                for (var i = 0; i < sortedCommanders.Count; i++)
                {
                    if (sortedCommanders[i].Id > currentCommander.Id)
                    {
                        target = sortedCommanders[i];
                        break;
                    }
                }
            }
            else
            {
                ICommanderStorageComponent storage = currentMapEntity?.GetComponent<ICommanderStorageComponent>();
                if (storage is { HasStoredCommander: true })
                {
                    for (var i = 0; i < sortedCommanders.Count; i++)
                    {
                        if (sortedCommanders[i].Id > storage.StoredCommanderId)
                        {
                            target = sortedCommanders[i];
                            break;
                        }
                    }
                }
            }

            if (target is null)
            {
                _actionSignals.OnCenterSelection?.SafeInvoke();
                target = sortedCommanders.First();
            }

            // Select is skipped when the target is the same object as the selected commander.
            if (!ReferenceEquals(target, currentCommander))
            {
                _selectionHandler.Select(target, SelectionSource.Hotkey);
            }
        }

        /// <summary>
        /// Cycles through owned towns, then settlements. It does nothing while an OS modifier is
        /// held, when the local team cannot use the HUD, or while a commander is acting.
        /// </summary>
        public void TrySelectNextTown()
        {
            if (_inputManager.IsOSFunctionHeld())
            {
                return;
            }

            if (!CanLocalTeamUseHUD(_facade) || _stateMachine.CurrentStateType == State.WaitForCommanderToFinish)
            {
                return;
            }

            // Each category is sorted by level, highest first, and settlements follow all towns.
            var towns = SortMapEntitiesByLevel(_facade.MapEntities.GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControlId, MapEntityCategory.Town).ToList());

            var settlements = SortMapEntitiesByLevel(_facade.MapEntities.GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControlId, MapEntityCategory.Settlement).ToList());
            towns.AddRange(settlements);
            
            if (towns.Count == 0)
            {
                return;
            }

            var currentMapEntity = _selectionHandler.SelectedMapEntity;

            IMapEntity entityToSelect = null;
            if (currentMapEntity != null)
            {
                // A non-town selection starts at index 0. For a town at index i the next index is
                // i + 1; from the last entry it equals the count, so entityToSelect stays null and
                // the first entry is chosen. Example: with three entries and index 1 selected,
                // index 2 is chosen. A selected town missing from the list gives -1 from
                // FindIndex, so index 0 is used.
                var currentIsTown = currentMapEntity.Category == MapEntityCategory.Town
                                    || currentMapEntity.Category == MapEntityCategory.Settlement;
                var nextTownIndex = 0;

                if (currentIsTown)
                {
                    nextTownIndex = towns.FindIndex(t => t.Id == currentMapEntity.Id);

                    nextTownIndex++;
                }

                if (nextTownIndex < towns.Count)
                {
                    entityToSelect = towns[nextTownIndex];
                }
            }

            // Also reached when nothing is selected.
            if (entityToSelect == null)
            {
                _selectionHandler.Select(towns.First(), SelectionSource.Hotkey);
                return;
            }

            if (!ReferenceEquals(entityToSelect, currentMapEntity))
            {
                _selectionHandler.Select(entityToSelect, SelectionSource.Hotkey);
            }
        }

        /// <summary>
        /// Returns a sorted copy and leaves the input list untouched. Every entity needs an
        /// ILevelComponent, because its Level is read without a check. Example: A (id 4, level 2),
        /// B (id 1, level 3) and C (id 2, level 2) sort to B, C, A.
        /// </summary>
        private List<IMapEntity> SortMapEntitiesByLevel(List<IMapEntity> entities)
        {
            var newList = new List<IMapEntity>();
            foreach (var e in entities)
            {
                newList.Add(e);
            }

            newList.Sort((t1, t2) =>
                         {
                             var points = t2.GetComponent<ILevelComponent>().Level.CompareTo(t1.GetComponent<ILevelComponent>().Level);
                             //If the level is equal, sort by id
                             if (points == 0)
                             {
                                 return t1.Id.CompareTo(t2.Id);
                             }
                             return points;
                         });
            

            return newList;
        }

        /// <summary>
        /// Returns true if the local team should be able to use the HUD.
        /// </summary>
        public static bool CanLocalTeamUseHUD(IClientAdventureFacade facade)
        {
            // The local team must be the current team and be either FullyInteractive or
            // SimTurnCannotBattle.
            var teamState = facade.Teams.GetTeamInteractionState(facade.Teams.LocalTeamInControlId);
            return facade.Teams.IsCurrentLocal
                   && ((teamState== TeamInteractionState.FullyInteractive 
                       || teamState == TeamInteractionState.SimTurnCannotBattle));
        }

        /// <summary>
        /// Gets the current map point from the active input module
        /// </summary>
        public Vector2 Point => _currentInputModule.GetCurrentMapPoint();
    }
}
