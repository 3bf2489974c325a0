/*
 * Turns player battle actions into command requests and turns executed command responses into
 * typed events for listeners. Each action method builds a request and hands it to ProcessRequest,
 * while the Can* methods ask ValidateRequest; subclasses supply both. Initialize subscribes
 * HandleResponseDelegate to the command processor's OnResponseExecuted and Dispose removes it, so
 * the events fire only between those two calls. Each response is matched by type, copied into a
 * payload, raised on its event, and then followed by OnAnyCommand and OnCommand. Target and troop
 * lookups read the shared IBattleState, which also gates most Can* checks through IsActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Events;

using AiMode = SongsOfConquest.Common.Ai.Adventure.Commands.SetAiModeCommand.Realm;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Abstract, so a subclass decides how requests are validated and where they are sent; this
    /// class owns only request construction and response-to-event mapping.
    /// </summary>
    public abstract class CommonBattleCommandsFacade : ICommonBattleCommandsFacade, IInitializable, IDisposable
    {
        #region ICommonBattleCommandsFacade

        /// <summary>
        /// Raised after every response that reaches OnResponseExecuted, whether or not its type
        /// matched a case in the switch.
        /// </summary>
        public System.Action OnAnyCommand { get; set; }
        public System.Action<OnNewTurnPayload> OnNewTurn { get; set; }
        public System.Action OnNewRound { get; set; }
        public System.Action<int, TroopAbilityType> OnTroopAbilityActivationCompleted { get; set; }
        /// <summary>
        /// The optional position is null when the response carries Constants.Battle.NoPosition
        /// instead of a real cell.
        /// </summary>
        public System.Action<int, TroopAbilityType, Vector2Int?> OnTroopAbilityActivationBegun { get; set; }
        public System.Action<int, bool, TroopAbilityType> OnTroopAbilityDeactivated { get; set; }
        public System.Action<int> OnRestrictionAdded { get; set; }
        public System.Action<int> OnRestrictionRemoved { get; set; }
        public System.Action<int> OnSurrender { get; set; }
        public System.Action<OnAttackPayload> OnAttack { get; set; }
        public System.Action<OnFaeyFirePayload> OnFaeyFire { get; set; }
        public System.Action<IBattleResult> OnBattleResult { get; set; }
        public System.Action<IBattleTroopState, List<Vector2Int>, int> OnMoved { get; set; }
        public System.Action<IBattleTroopState> OnTeleported { get; set; }
        public System.Action<IBattleTroopState, bool> OnPushed { get; set; }
        public System.Action<IBattleTroopState> OnBurrowDown { get; set; }
        public System.Action<IBattleTroopState, bool> OnBurrowUp { get; set; }
        public System.Action<IBattleTroopState, Vector2Int[]> OnBullRushed { get; set; }
        public System.Action<OnDamagePayload> OnDamage { get; set; }
        public System.Action<int, BacteriaReference> OnBacteriaAdded { get; set; }
        public System.Action<int, BacteriaReference> OnBacteriaRemoved { get; set; }
        public System.Action<int, BacteriaReference> OnBacteriaModifierApplied { get; set; }
        public System.Action<int> OnMapEntityCreated { get; set; }
        public System.Action<int> OnMapEntityDestroyed { get; set; }
        public System.Action<int> OnTroopStatisticChanged { get; set; }
        public System.Action OnQueueChanged { get; set; }
        public System.Action<OnEssenceWalletChangedPayload> OnEssenceWalletChanged { get; set; }
        public System.Action<OnTroopGenerateEssencePayload> OnTroopGenerateEssence { get; set; }
        public System.Action<OnBattleOverPayload> OnBattleOver { get; set; }
        public System.Action OnBeginBattle { get; set; }
        public System.Action<OnHostMigratedPayload> OnHostMigrated { get; set; }
        public System.Action<SpellCastResponse> OnSpellCasted { get; set; }
        public System.Action<OnBattleAiModeChangedPayload> OnAiModeChanged { get; set; }
        public System.Action<OnTroopCreatedPayload> OnTroopCreated { get; set; }
        public System.Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged { get; set; }
        /// <summary>
        /// Receives the raw response after all typed events for it have been raised.
        /// </summary>
        public System.Action<ICommandResponse> OnCommand { get; set; }

        #endregion

        #region IInitializable, IDisposable

        public void Initialize()
        {
            // Delegate.Combine appends to any handlers already on the processor rather than
            // replacing them, so each call adds one more subscription and must be balanced by one
            // Dispose.
            CommandProcessor.OnResponseExecuted = (Action<ICommandResponse>)Delegate.Combine(CommandProcessor.OnResponseExecuted, new Action<ICommandResponse>(HandleResponseDelegate));
        }
        
        public void Dispose()
        {
            // Delegate.Remove matches by target and method, so this freshly built delegate still
            // finds the one added in Initialize; if it was never added, the invocation list is
            // left as it was.
            CommandProcessor.OnResponseExecuted = (Action<ICommandResponse>)Delegate.Remove(CommandProcessor.OnResponseExecuted, new Action<ICommandResponse>(HandleResponseDelegate));
        }

        #endregion
        
        #region Injection

        /// <summary>
        /// Used only by SendInteractionResult, to turn the interaction result into its serialized
        /// form before it goes into a request.
        /// </summary>
        private IObjectSerializer _objectSerializer;
        
        public CommonBattleCommandsFacade(
            IBattleState battleState,
            IObjectSerializer objectSerializer,
            ICommandProcessor commandProcessor
        )
        {
            _objectSerializer = objectSerializer;
            BattleState = battleState;
            CommandProcessor = commandProcessor;
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Shared source for IsActive, the turn queue, troops, map entities and bacteria owners
        /// read by the lookups and checks below.
        /// </summary>
        protected IBattleState BattleState { get; }
        /// <summary>
        /// Its OnResponseExecuted hook is what Initialize and Dispose attach to and detach from.
        /// </summary>
        protected ICommandProcessor CommandProcessor { get; }

        #endregion

        #region Player Battle Commands

        public void UseTroopAbility(int troopId, Vector2Int? position = null)
        {
            // Goes straight to ProcessRequest without an IsActive check; the subclass's
            // ProcessRequest receives the request as built.
            ProcessRequest(new UseTroopAbilityCommand.Request(troopId, position));
        }
        
        public bool CanUseTroopAbility(int troopId, Vector2Int? position = null)
        {
            // The && short-circuits, so when the battle is inactive the request is never built and
            // ValidateRequest is never called.
            return BattleState.IsActive 
                && ValidateRequest(new UseTroopAbilityCommand.Request(troopId, position));
        }

        public bool CanWait()
        {
            return BattleState.IsActive 
                && ValidateRequest(new WaitBattleTurnCommand.Request());
        }

        public void EndTurn()
        {
            // The troop at the head of the queue is taken as the one ending its turn, so the queue
            // must hold at least one entry when this is called.
            var request = new EndBattleTurnCommand.Request(BattleState.Queue[0].Id, false);
            ProcessRequest(request);
        }

        public bool CanEndTurn()
        {
            // Checked before Queue[0] is read, so an inactive battle returns false without
            // touching the queue.
            if (!BattleState.IsActive)
                return false;

            var request = new EndBattleTurnCommand.Request(BattleState.Queue[0].Id, false);
            return ValidateRequest(request);
        }

        public void Move(int troopId, Vector2Int destination)
        {
            // The same request shape as CanMove, so a destination that validated there is sent
            // here unchanged.
            ProcessRequest(new MoveBattleTroopCommand.Request(troopId, destination, false));
        }
        
        public bool CanMove(int troopId, Vector2Int destination)
        {
            if (!BattleState.IsActive)
                return false;

            var request = new MoveBattleTroopCommand.Request(troopId, destination, false);
            return ValidateRequest(request);
        }

        /// <summary>
        /// Both lookups run independently with no early return: if a live troop and a visible map
        /// entity share the point, two attack requests are sent, and if neither is there, nothing
        /// is sent.
        /// </summary>
        public void Attack(int troopId, Vector2Int point)
        {
            // Dead troops are skipped by TroopAtPoint, so a corpse on the cell does not become the
            // target.
            var troopAtPoint = TroopAtPoint(point);
            if (troopAtPoint != null)
            {
                ProcessRequest(new AttackBattleTroopCommand.Request(troopId, troopAtPoint.Id, AttackTrigger.Player));
            }

            var mapEntityAtPoint = MapEntityAtPoint(point);
            if (mapEntityAtPoint != null)
            {
                ProcessRequest(new AttackBattleMapEntityCommand.Request(troopId, mapEntityAtPoint.Id));
            }
        }
        
        /// <summary>
        /// Unlike Attack, this returns after validating the troop request, so when a troop occupies
        /// the point the map entity there is never validated.
        /// </summary>
        public bool CanAttack(int troopId, Vector2Int point)
        {
            if (!BattleState.IsActive)
                return false;

            var troopAtPoint = TroopAtPoint(point);
            if (troopAtPoint != null)
            {
                var attackRequest = new AttackBattleTroopCommand.Request(troopId, troopAtPoint.Id, AttackTrigger.Player);
                return ValidateRequest(attackRequest);
            }

            var mapEntityAtPoint = MapEntityAtPoint(point);
            if (mapEntityAtPoint != null)
            {
                var attackRequest = new AttackBattleMapEntityCommand.Request(troopId, mapEntityAtPoint.Id);
                return ValidateRequest(attackRequest);
            }

            // No live troop and no enabled, visible map entity at the point means there is nothing
            // to attack.
            return false;
        }
        
        public void CastSpell(int casterTeamId, SpellTypes spellType, List<Vector2Int> points)
        {
            // An inactive battle makes the call a silent no-op rather than sending a request.
            if (!BattleState.IsActive) return;

            ProcessRequest(new CastBattleSpellCommand.Request(casterTeamId, spellType, points));
        }

        public bool CanCastSpell(int casterTeamId, SpellTypes spellType, List<Vector2Int> points)
        {
            return BattleState.IsActive && ValidateRequest(new CastBattleSpellCommand.Request(casterTeamId, spellType, points));
        }
        
        public void SendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType, IMapEntityResult result)
        {
            // The result object is serialized first so the request carries the serialized form
            // together with the component type.
            var serializedResult = _objectSerializer.Serialize(result);
            var request = new SendBattleInteractionResultCommand.Request(interactorId, interactionPoint, componentType, serializedResult);
            ProcessRequest(request);
        }

        #endregion

        #region Responses

        /// <summary>
        /// Typed events from OnResponseExecuted are raised before OnCommand, so OnCommand listeners
        /// see a response only after the specific handlers have run.
        /// </summary>
        protected void HandleResponseDelegate(ICommandResponse r)
        {
            OnResponseExecuted(r);
            OnCommand.SafeInvoke(r);
        }
        
        /// <summary>
        /// Virtual, so a subclass can handle more response types; an override that skips the base
        /// call stops every event below, including OnAnyCommand.
        /// </summary>
        protected virtual void OnResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case BattleResultCommand.Response battleResultResponse:
                    OnBattleResult.SafeInvoke(battleResultResponse.Result);
                    break;
                
                case EndBattleTurnCommand.Response endTurnResponse:
                    // StackThatEndedTurnId becomes PreviousTroopId, pairing the troop that just
                    // ended its turn with the one now starting.
                    var onNewTurnPayload = new OnNewTurnPayload()
                    {
                        NewTroopId = endTurnResponse.NewTurnTroopId,
                        PreviousTroopId = endTurnResponse.StackThatEndedTurnId,
                        NewTeamId = endTurnResponse.NewTeamId,
                        PreviousTeamId = endTurnResponse.PreviousTeamId
                    };
                    OnNewTurn?.Invoke(onNewTurnPayload);
                    break;
                
                case NewBattleRoundCommand.Response newRoundResponse:
                    OnNewRound?.Invoke();
                    break;

                case MoveBattleTroopCommand.Response moveResponse:
                    // TroopFromUID returns null when no troop has this id, and that null is passed
                    // on to OnMoved listeners.
                    var movedTroopState = TroopFromUID(moveResponse.Id);
                    // Path points are converted to Vector2Int in path order; PreviousMovesLeft is
                    // passed on as the third argument.
                    var path = moveResponse.Path.Select(t => t.point.ToVector2Int()).ToList();
                    OnMoved?.Invoke(movedTroopState, path, moveResponse.PreviousMovesLeft);
                    break;
                
                case DestroyBattleMapEntityCommand.Response destroyMapEntityResponse:
                    OnMapEntityDestroyed.SafeInvoke(destroyMapEntityResponse.MapEntityId);
                    break;
                
                case CreateBattleMapEntityCommand.Response createMapEntityResponse:
                    OnMapEntityCreated.SafeInvoke(createMapEntityResponse.State.Id);
                    break;
                
                // Troop-on-troop attacks share OnAttack with map entity attacks and are told apart
                // only by DidAttackMapEntity being false here.
                case PerformBattleTroopAttackCommand.Response attackResponse:
                    OnAttack?.Invoke(new OnAttackPayload()
                    {
                        AttackerId = attackResponse.AttackerTroopId,
                        DidAttackMapEntity = false,
                        Result = attackResponse.Damage
                    });
                    break;
                
                case FaeyFireCommand.Response faeyFireResponse:
                    OnFaeyFire?.Invoke(new OnFaeyFirePayload()
                    {
                        AttackerId = faeyFireResponse.AttackerId,
                        DamageResults = faeyFireResponse.DamageResults
                    });
                    break;
                
                case DamageBattleTroopCommand.Response damageResponse:
                    // BacteriaType is filled only for troop damage; the map entity damage payload
                    // below leaves it at its default.
                    OnDamage?.Invoke(new OnDamagePayload()
                    {
                        AttackerId = damageResponse.AttackingTroopId,
                        TargetIsMapEntity = false,
                        Result = damageResponse.Damage,
                        IsSplashDamage = damageResponse.IsSplashDamage,
                        BacteriaType = damageResponse.BacteriaType
                    });
                    break;
                
                case SongsOfConquest.Common.Entities.Battle.PerformBattleMapEntityAttackCommand.Response mapEntityAttackResponse:
                    // Same event as troop attacks, with DidAttackMapEntity set to true.
                    OnAttack?.Invoke(new OnAttackPayload()
                    {
                        AttackerId = mapEntityAttackResponse.AttackerTroopId,
                        DidAttackMapEntity = true,
                        Result = mapEntityAttackResponse.Damage
                    });
                    break;
                
                case SongsOfConquest.Common.Entities.Battle.DamageBattleMapEntityCommand.Response mapEntityDamageResponse:
                    // TargetIsMapEntity true is the only flag that separates this from troop
                    // damage on the shared OnDamage event.
                    OnDamage?.Invoke(new OnDamagePayload()
                    {
                        AttackerId = mapEntityDamageResponse.AttackerId,
                        TargetIsMapEntity = true,
                        Result = mapEntityDamageResponse.Damage,
                        IsSplashDamage = mapEntityDamageResponse.IsSplashDamage
                    });
                    break;
                
                case AddBattleBacteriaCommand.Response addBacteriaResponse:
                    // One event per entry, so a response that adds bacteria to several states
                    // notifies each separately; no entries means no events.
                    foreach (var entry in addBacteriaResponse.Entries)
                    {
                        OnBacteriaAdded?.Invoke(entry.StateId, entry.BacteriaReference);
                    }
                    break;
                
                case RemoveBattleBacteriaCommand.Response removedBacteriaResponse:
                    foreach (var entry in removedBacteriaResponse.Entries)
                    {
                        OnBacteriaRemoved?.Invoke(entry.StateId, entry.BacteriaReference);
                    }
                    break;
                
                case TroopAbilityActivationBeginCommand.Response activationBeginResponse:
                    // The NoPosition sentinel is mapped back to null, matching the nullable
                    // position that UseTroopAbility accepts.
                    var position = activationBeginResponse.Position != Constants.Battle.NoPosition
                        ? activationBeginResponse.Position
                        : (Vector2Int?)null;
                    OnTroopAbilityActivationBegun?.Invoke(activationBeginResponse.BattleTroopId, activationBeginResponse.TroopAbility, position);
                    break;
                
                case TroopAbilityActivationCompleteCommand.Response activationCompleteResponse:
                    OnTroopAbilityActivationCompleted?.Invoke(activationCompleteResponse.BattleTroopId, activationCompleteResponse.TroopAbility);
                    break;
                
                case TroopAbilityDeactivatedCommand.Response activationInterruptedResponse:
                    OnTroopAbilityDeactivated?.Invoke(activationInterruptedResponse.BattleTroopId, activationInterruptedResponse.WasAborted, activationInterruptedResponse.TroopAbility);
                    break;
                
                case SurrenderBattleCommand.Response surrenderResponse:
                    OnSurrender.SafeInvoke(surrenderResponse.TeamId);
                    break;

                case AddBattleTroopRestrictionCommand.Response addRestrictionResponse:
                    OnRestrictionAdded?.Invoke(addRestrictionResponse.BattleTroopId);
                    break;
                
                case RemoveBattleTroopRestrictionCommand.Response removeRestrictionResponse:
                    OnRestrictionRemoved.SafeInvoke(removeRestrictionResponse.BattleTroopId);
                    break;

                case ChangeBattleBacteriaModifierCommand.Response changeBacteriaModifierResponse:
                    // Modifier changes need filtering and grouping before events are raised, so
                    // they are handled in a separate method.
                    InvokeBacteriaModifierChanges(changeBacteriaModifierResponse);
                    break;

                case UpdateBattleQueueCommand.Response updateQueueResponse:
                    OnQueueChanged?.Invoke();
                    break;
                
                case BattleGameOverCommand.Response battleGameOverResponse:
                    OnBattleOver?.Invoke(new OnBattleOverPayload() { WinningCommanderId = battleGameOverResponse.WinningCommanderId, LosingCommanderId = battleGameOverResponse.LosingCommanderId});
                    break;
                
                case CastBattleSpellCommand.Response battleSpellResponse:
                    // A spell cast raises two events in order: the cast itself, then a wallet
                    // change for the casting commander.
                    OnSpellCasted?.Invoke(battleSpellResponse.CastResponse);
                    OnEssenceWalletChanged.SafeInvoke(new OnEssenceWalletChangedPayload() { CommanderId = battleSpellResponse.CommanderId });
                    break;
                
                case TroopGenerateEssenceCommand.Response troopGenerateEssenceResponse:
                    OnTroopGenerateEssence.SafeInvoke(new OnTroopGenerateEssencePayload() { TroopId = troopGenerateEssenceResponse.BattleTroopId, ReceivingCommanderId = troopGenerateEssenceResponse.ReceivingCommanderId });
                    break;
                
                case TeleportBattleTroopCommand.Response battleTeleportResponse:
                    // One OnTeleported per entry, each with the troop looked up by id, which may
                    // be null if the id is unknown.
                    battleTeleportResponse.Entries.ForEach(entry => OnTeleported?.Invoke(TroopFromUID(entry.Id)));
                    break;
                
                case PushBattleTroopCommand.Response battlePushResponse:
                    OnPushed?.Invoke(TroopFromUID(battlePushResponse.TroopId), battlePushResponse.IsFirstPart);
                    break;
                
                case BurrowDownCommand.Response burrowDownResponse:
                    OnBurrowDown.SafeInvoke(TroopFromUID(burrowDownResponse.TroopId));
                    break;
                
                case BurrowUpCommand.Response burrowUpResponse:
                    OnBurrowUp.SafeInvoke(TroopFromUID(burrowUpResponse.TroopId), burrowUpResponse.BurrowSuccess);
                    break;
                
                case BullRushCommand.Response bullRushResponse:
                    OnBullRushed.SafeInvoke(TroopFromUID(bullRushResponse.TroopId), bullRushResponse.Path);
                    break;
                
                case StartBattleCommand.Response beginBattleResponse:
                    OnBeginBattle.SafeInvoke();
                    break;
                
                case SetAiModeCommand.Response battleAiModeResponse:
                    // Only Battle or Both realm changes are passed on; any other realm value is
                    // ignored here.
                    if (battleAiModeResponse.SettingRealm == AiMode.Battle || battleAiModeResponse.SettingRealm == AiMode.Both)
                    {
                        OnAiModeChanged.SafeInvoke(new OnBattleAiModeChangedPayload() { TeamId = battleAiModeResponse.TeamId});
                    }
                    break;
                
                case OnHostMigratedCommand.Response onHostMigratedResponse:
                    OnHostMigrated.SafeInvoke(new OnHostMigratedPayload(){NewHostClientId = onHostMigratedResponse.NewHostClientId});
                    break;
                
                case CreateBattleTroopCommand.Response createBattleTroopResponse:
                    OnTroopCreated.SafeInvoke(new OnTroopCreatedPayload(){TroopState = createBattleTroopResponse.Troop});
                    break;
                
                case AddEssenceToWalletCommand.Response addEssenceToWalletResponse:
                    OnEssenceWalletChanged.SafeInvoke(new OnEssenceWalletChangedPayload() { CommanderId = addEssenceToWalletResponse.CommanderId});
                    break;
                
                case ChangeClientSyncStateCommand.Response changeClientSyncStateResponse:
                    // One event per syncing client, all carrying the same State from the response.
                    foreach (var clientId in changeClientSyncStateResponse.SyncingClients)
                    {
                        OnClientSyncStateChanged?.Invoke(new OnClientSyncStateChangedPayload(){ClientId = clientId, StateType = changeClientSyncStateResponse.State});
                    }
                    break;
            }
            // Runs after the switch for every response, matched or not, and before OnCommand.
            OnAnyCommand?.Invoke();
        }
        
        /// <summary>
        /// Raises OnTroopStatisticChanged once per troop change set, then one
        /// OnBacteriaModifierApplied per bacteria reference among the Added changes. Changes are
        /// grouped by type and then by reference id, so duplicates collapse: three Added changes
        /// from reference 7 plus one Removed from reference 7 give a single applied event for
        /// reference 7.
        /// </summary>
        private void InvokeBacteriaModifierChanges(ChangeBattleBacteriaModifierCommand.Response changeBacteriaModifierResponse)
        {
            foreach (var change in changeBacteriaModifierResponse.ChangeSets)
            {
                //The only things that currently have stats are troops
                var targetType = Type.GetType(change.TargetTypeName);
                // Type.GetType returns null for a name it cannot resolve, and
                // IsAssignableFrom(null) returns false, so such change sets are skipped along with
                // non-troop targets.
                if (!typeof(IBattleTroopState).IsAssignableFrom(targetType)) continue;
                
                // Raised for every troop change set before any modifier event, even when none of
                // its changes are Added.
                OnTroopStatisticChanged?.Invoke(change.TargetId);
                
                // The outer grouping separates Added from other change types, so the same
                // reference can appear once per change type.
                foreach (var changeGroup in change.Changes.GroupBy(x => x.ChangeType))
                {
                    foreach (var bacteriaRefGroup in changeGroup.GroupBy(x => x.Modifier.BacteriaReferenceId))
                    {
                        // Every change in the group shares the key, so this picks the group's
                        // first change as the representative.
                        var changedModifier = bacteriaRefGroup.First(x => x.Modifier.BacteriaReferenceId == bacteriaRefGroup.Key);
                        // The owner is found by id and owner type; it may be null, which the
                        // null-conditional access below tolerates.
                        var owner = BattleState.GetBacteriaOwner(changedModifier.Modifier.BacteriaReferenceOwnerId,
                            changedModifier.Modifier.BacteriaReferenceOwnerType);
                        
                        // The reference is looked up on the owner's current bacteria list, so a
                        // reference that is no longer there yields null.
                        var bacteriaRef = owner?.Bacterias.FirstOrDefault(x => x.Id == changedModifier.Modifier.BacteriaReferenceId);
                        //Can sometimes be null
                        if (bacteriaRef != null && 
                            changeGroup.Key == BacteriaModifierChangeType.Added)
                        {
                            // Only Added groups with a resolved reference reach listeners; other
                            // change types affect only the statistic event above.
                            OnBacteriaModifierApplied?.Invoke(change.TargetId, bacteriaRef);
                        }
                    }
                }
                
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns the first live troop whose Position equals the point, or null; dead troops on
        /// the cell are ignored.
        /// </summary>
        protected IBattleTroopState TroopAtPoint(Vector2Int point)
        {
            return BattleState.BattleTroops
                .FirstOrDefault(x => x.GetIsAlive() && x.Position == point);
        }
        
        /// <summary>
        /// Disabled or hidden map entities are skipped, so they can't be attacked through Attack or
        /// CanAttack.
        /// </summary>
        protected IMapEntityState MapEntityAtPoint(Vector2Int point)
        {
            return BattleState.MapEntityStates
                .FirstOrDefault(x => x.IsEnabled && x.IsVisibleInGame && x.Position == point);
        }

        /// <summary>
        /// Unlike TroopAtPoint this does not filter on being alive, so responses about dead troops
        /// still resolve; it returns null for an unknown id.
        /// </summary>
        protected IBattleTroopState TroopFromUID(int id)
        {
            return BattleState.BattleTroops.FirstOrDefault(x => x.Id == id);
        }
        
        /// <summary>
        /// Answers whether a request would be accepted; every Can* method relies on it after its
        /// own IsActive check.
        /// </summary>
        protected abstract bool ValidateRequest(ICommandRequest request);
        /// <summary>
        /// Sends or executes the request; the results come back through the command processor's
        /// OnResponseExecuted hook.
        /// </summary>
        protected abstract void ProcessRequest(ICommandRequest request);

        #endregion
    }
}
