/*
 * Picks the mouse cursor shape on the adventure map from a small state machine. Callers set the
 * state and push destination and hover tiles through SetCurrentTile, which calls Refresh. Refresh
 * does nothing when the pointer is off the game window, and forces the Default cursor over UI or
 * while panning or the camera moves; otherwise it runs the current state's update handler. In the
 * commander state that handler chooses a cursor from fog, the commander on the destination tile,
 * the map entity there and movement rules. LateTick re-runs Refresh when the pointer's over-UI
 * flag differs from the value the update handlers last cached, and Dispose clears the cursor.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.View.Menu.Cursor;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureCursorManager : IAdventureCursorManager, ILateTickable, IInitializable, IDisposable
    {
        /// <summary>
        /// Set from outside through SetState; only SelectedCommander and SelectedMapEntity
        /// recompute the cursor on each Refresh, while the other states set it once on entry.
        /// </summary>
        public enum State
        {
            None,
            SelectedCommander,
            SelectedMapEntity,
            Waiting,
            WaitingForTurn
        }
        
        private readonly StateMachine<State> _stateMachine = new StateMachine<State>("HumanAdventureController: Cursor", true);
        private IClientAdventureFacade _facade;
        private ICursorManager _cursorManager;
        /// <summary>
        /// The destination tile drives the commander and entity lookups and the move check, the
        /// hover tile is used only for the fog test, and the reach flag gates the Move and entity
        /// cursors.
        /// </summary>
        private Vector2Int _currentDestinationTile;
        private Vector2Int _currentHoverTile;
        private bool _canReachCurrentHoverTile;
        private IInputManager _inputManager;
        private ICameraController _cameraController;
        private ISelectionHandler _selectionHandler;
        private IFogManager _fogManager;
        
        /// <summary>
        /// Written only inside IsOverUI(), so it holds the last value seen by the two
        /// selected-state handlers; LateTick compares it with the live flag.
        /// </summary>
        private bool _isOverUI;
        
        [Inject]
        public AdventureCursorManager(IClientAdventureFacade facade, ICursorManager cursorManager, IInputManager inputManager,
            ICameraController cameraController, ISelectionHandler selectionHandler, IFogManager fogManager)
        {
            _inputManager = inputManager;
            _cameraController = cameraController;
            _selectionHandler = selectionHandler;
            _fogManager = fogManager;
            _facade = facade;
            _cursorManager = cursorManager;
            // The second argument runs on entering a state and the third on each Update;
            // SelectedCommander passes its handler in both slots so the cursor is right the moment
            // a commander is selected, and SelectedMapEntity has no entry action.
            _stateMachine.RegisterState(State.None, HandleNoneEnter);
            _stateMachine.RegisterState(State.SelectedCommander, HandleSelectedCommanderUpdate, HandleSelectedCommanderUpdate);
            _stateMachine.RegisterState(State.SelectedMapEntity, null, HandleSelectedMapEntityUpdate);
            _stateMachine.RegisterState(State.Waiting, HandleWaitingEnter);
            _stateMachine.RegisterState(State.WaitingForTurn, HandleWaitingForTurnEnter);
        }

        private void HandleWaitingEnter()
        {
            _cursorManager.SetCursor(CursorType.Wait);
        }
        
        public void Initialize()
        {
            // Starting in None shows the Default cursor before any caller sets a state.
            _stateMachine.ChangeState(State.None);
        }

        public void SetCurrentTile(Vector2Int currentDestinationTile, Vector2Int currentHoverTile, bool canReach)
        {
            _currentDestinationTile = currentDestinationTile;
            _currentHoverTile = currentHoverTile;
            _canReachCurrentHoverTile = canReach;
            // Refreshing right after storing means the cursor follows the new tile without waiting
            // for a frame.
            Refresh();
        }

        private void Refresh()
        {
            // Off the game window the cursor is left as it is and no state update runs.
            if (!_inputManager.Screen.Primary.IsOverGameWindow)
            {
                return;
            }
            // These cases win over every state: the cursor becomes Default and the state update is
            // skipped; the type check avoids setting the same cursor again.
            if (_inputManager.Screen.Primary.IsOverUI
                || _inputManager.Screen.Primary.IsPanning
                || _cameraController.IsMoving)
            {
                if (_cursorManager.CurrentType != CursorType.Default)
                {
                    _cursorManager.SetCursor(CursorType.Default);
                }

                return;
            }
            // WaitingForTurn sets Wait only on entry, and the branch above can replace it with
            // Default, so it is set again here once the pointer is back over the map.
            if (_stateMachine.CurrentStateType == State.WaitingForTurn && _cursorManager.CurrentType != CursorType.Wait)
            {
                _cursorManager.SetCursor(CursorType.Wait);
            }
            _stateMachine.Update();
        }
        
        private bool IsOverUI()
        {
            _isOverUI = _inputManager.Screen.Primary.IsOverUI;
            if (_isOverUI)
            {
                _cursorManager.SetCursor(CursorType.Default);
                return true;
            }

            return false;
        }

        public void SetState(State state)
        {
            _stateMachine.ChangeState(state);
        }
        
        private void HandleNoneEnter()
        {
            _cursorManager.SetCursor(CursorType.Default);
        }

        private void HandleSelectedMapEntityUpdate()
        {
            if (IsOverUI())
            {
                return;
            }

            // With no selected entity the cursor keeps whatever it last showed.
            if (_selectionHandler.SelectedMapEntity == null)
            {
                return;
            }
            _cursorManager.SetCursor(CursorType.Default);
        }
        
        private void HandleSelectedCommanderUpdate()
        {           
            // IsOverUI() has already set Default here; the cursor is then cleared as well.
            if (IsOverUI())
            {
                _cursorManager.ClearCursor();
                return;
            }

            // Any fog value other than 255 on the hover tile shows Unknown and skips every later
            // check.
            if (_fogManager.GetFog(_currentHoverTile.x, _currentHoverTile.y) != 255)
            {
                _cursorManager.SetCursor(CursorType.Unknown);
                return;
            }

            TeamInteractionState teamInteractionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId);
            // Needs a selected commander in this state; the selected commander standing on the
            // tile is ignored, so the code falls through to the entity and move checks.
            var hoveringCommander = _facade.Commanders.GetAtPoint(_selectionHandler.SelectedCommander.TeamId, _currentDestinationTile);
            if (hoveringCommander != null && hoveringCommander != _selectionHandler.SelectedCommander)
            {
                // A commander hidden by fog is ignored too. A visible non-partner gives Battle, or
                // CannotAttack under SimTurnCannotBattle; a partner gives Interact only when it is
                // on the same team and battles are allowed, otherwise Default.
                if (_fogManager.GetFog(hoveringCommander.Position.x, hoveringCommander.Position.y) == 255)
                {
                    if(!_facade.Teams.IsInPartnership(_selectionHandler.SelectedCommander.TeamId, hoveringCommander.TeamId))
                    {
                        var cursorType = teamInteractionState == TeamInteractionState.SimTurnCannotBattle
                            ? CursorType.CannotAttack
                            : CursorType.Battle;
                        _cursorManager.SetCursor(cursorType);
                        return;
                    }
                    // We can see the commander.
                    var commanderCursorType = teamInteractionState == TeamInteractionState.SimTurnCannotBattle || _selectionHandler.SelectedCommander.TeamId != hoveringCommander.TeamId
                        ? CursorType.Default
                        : CursorType.Interact;
                    _cursorManager.SetCursor(commanderCursorType);
                    return;
                }
            }
            
            var hoveringMapEntity = _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, _currentDestinationTile);
            if (hoveringMapEntity != null && hoveringMapEntity.CanHover())
            {
                // This stays CannotMove when the tile is unreachable or no commander is selected.
                CursorType cursorType = CursorType.CannotMove;
                if (_canReachCurrentHoverTile)
                {
                    if (_selectionHandler.SelectedCommander != null)
                    {
                        var inPartnership = _facade.Teams.IsInPartnership(_facade.MapEntities.GetOwningTeamId(hoveringMapEntity.Id), _facade.Teams.LocalTeamInControlId);
                        var hasGarrison = hoveringMapEntity.HasComponent<IGarrisonComponent>();
                        var hasStorage = hoveringMapEntity.HasComponent<ITroopStorageComponent>();
                        var isBuilding = hoveringMapEntity.HasComponent<IIsBuildingComponent>();

                        if(!_facade.MapEntities.CanTeamInteractWithMapEntity(_facade.Teams.LocalTeamInControlId, hoveringMapEntity))
                        {
                            cursorType = CursorType.Default;
                        }
                        else if(!inPartnership)
                        {
                            // The checks below run in order and a later match overwrites an
                            // earlier one, so a hostile Town with a garrison and an interactable
                            // component goes Interact, then CannotAttack, and ends as MeleeAttack.
                            if (hoveringMapEntity.HasComponent<IInteractableComponent>())
                            {
                                cursorType = CursorType.Interact;
                            }
                            
                            if (hasGarrison)
                            {
                                cursorType = CursorType.CannotAttack;
                            }
                            
                            // Pillage needs an unpillaged building with no storage and no
                            // garrison, and Claim or a town category still overrides it.
                            if (isBuilding
                                && !hoveringMapEntity.GetIsPillaged()
                                && !hasStorage 
                                && !hasGarrison)
                            {
                                cursorType = CursorType.Pillage;
                            }

                            if (hoveringMapEntity.HasComponent<IClaimableComponent>())
                            {
                                cursorType = CursorType.Claim;
                            }

                            if (hoveringMapEntity.Category == MapEntityCategory.Town || hoveringMapEntity.Category == MapEntityCategory.TownWallGate)
                            {
                                cursorType = CursorType.MeleeAttack;
                            }
                        }
                        else
                        {
                            // For partners the baseline is Default; a pillaged entity shows Repair
                            // even if it has a recruitment pool, and a TownWallGate always ends on
                            // Move.
                            cursorType = CursorType.Default;
                            if (hoveringMapEntity.HasComponent<ITroopStorageComponent>())
                            {
                                cursorType = CursorType.Interact;
                            }
                            if (hoveringMapEntity.HasComponent<IRecruitmentPoolComponent>())
                            {
                                cursorType = CursorType.PurchaseTroops;
                            }

                            if (hoveringMapEntity.GetIsPillaged())
                            {
                                cursorType = CursorType.Repair;
                            }

                            if (hoveringMapEntity.Category == MapEntityCategory.TownWallGate)
                            {
                                cursorType = CursorType.Move;
                            }
                        }
                    }
                }
               
                // The return keeps the move check below from overwriting the entity cursor.
                _cursorManager.SetCursor(cursorType);

                return;
            }
            
            // When no hoverable entity is on the tile, Move needs both the command check and the
            // reach flag; if either is false the cursor is CannotMove.
            var canMove = _facade.Commands.CanMove(_selectionHandler.SelectedCommander.Id, _currentDestinationTile);
            _cursorManager.SetCursor(canMove && _canReachCurrentHoverTile ? CursorType.Move : CursorType.CannotMove);
        }
        
        private void HandleWaitingForTurnEnter()
        {
            _cursorManager.SetCursor(CursorType.Wait);
        }

        public void LateTick()
        {
            // A change in the over-UI flag triggers a full Refresh, so the cursor updates when the
            // pointer crosses onto or off the UI even if the tile did not change.
            if (_isOverUI != _inputManager.Screen.Primary.IsOverUI)
            {
                Refresh();
            }
        }

        public void Dispose()
        {
            // Clears the cursor when the owner disposes this manager, so its last shape does not
            // linger.
            _cursorManager.ClearCursor();
        }
    }
}
