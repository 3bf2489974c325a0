/*
 * Base class for bacterias that live on a battle troop: it checks its owner on initialize, answers
 * round and team queries through the server battle facade, and turns generic battle events into
 * narrower virtual hooks. HandleBacteriaBattleEvent filters each event down to the ones that
 * concern the owning troop, by comparing the troop reference or its Id against the event payload,
 * and then calls the matching hook. Subclasses override only the hooks they need, and every hook
 * is empty by default. Adventure events are ignored and the modifier methods do nothing, so
 * derived classes carry any real effect.
 */
using System;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Server.Battle;
using PathNode = Fennelia.Pathfinding.PathNode;

namespace SongsOfConquest.Server.Bacterias
{
    public abstract class AbstractBattleTroopBacteria : AbstractBacteria
    {
        /// <summary>
        /// Assumes BattleTroopState - otherwise the behavior is undefined or will at least crash. Make sure that
        /// only BattleTroopStates use this bacteria. If you think there is need for other states with this bacteria
        /// using this class, it may be possible to cast them to BattleTroopState and use their underlying ITroopState.
        /// </summary>
        protected SongsOfConquest.Common.Battle.IBattleTroopState BattleTroop => RegisteredOwner as IBattleTroopState;

        /// <summary>
        /// Both flags are fixed to false here; a subclass that reports globals or dynamic data has
        /// to override them.
        /// </summary>
        public override bool ContainsGlobals => false;
        public override bool IsBasedOnDynamicData => false;

        /// <summary>
        /// Battle facade supplied by the constructor and never null afterwards; used for the round
        /// number, team lookup and troop lookups, and open to subclasses.
        /// </summary>
        protected IServerBattleFacade _battleFacade;

        public AbstractBattleTroopBacteria(IServerBattleFacade battleFacade)
            : base()
        {
            // Rejecting null here lets every later facade access assume the field is set.
            if (battleFacade == null)
            {
                throw new ArgumentNullException(nameof(battleFacade));
            }

            _battleFacade = battleFacade;
        }

        protected override void HandleInitialize()
        {
            // BattleTroop is an 'as' cast, so an owner of any other type yields null; failing at
            // initialize reports the wrong owner type before any event handler dereferences it.
            if (BattleTroop == null)
            {
                throw new InvalidOperationException("Cannot add bacteria on something else than a IBattleTroopState. Invalid Type:" + this.RegisteredOwner.GetType().FullName);
            }
        }

        public override void ApplyGlobalModifiers()
        {
        }

        public override void ApplyInheritanceModifiers()
        {
        }

        public override void RemoveAllModifiers()
        {
        }

        /// <summary>
        /// The round comes from the battle queue rather than any adventure turn counter.
        /// </summary>
        protected override int GetCurrentRoundNumber()
        {
            return _battleFacade.Queue.CurrentRound;
        }

        protected override int GetTeamIdForOwner()
        {
            return _battleFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            // Turn start and end payloads are troop states, and the reference comparison means
            // only the owner's own turn reaches the hook; a payload of another type casts to null
            // and, since BattleTroop is non-null after initialize, is skipped.
            if (type == BacteriaBattleEventType.BattleTurnStarted && (args as SongsOfConquest.Common.Battle.IBattleTroopState) == BattleTroop)
            {
                HandleDidGetTurn();
            }
            else if (type == BacteriaBattleEventType.BattleTurnEnded && (args as SongsOfConquest.Common.Battle.IBattleTroopState) == BattleTroop)
            {
                HandleDidEndTurn();
            }
            else if (type == BacteriaBattleEventType.BattleTroopWasAttacked)
            {
                // Attack and damage payloads carry the target's StateId, so the hook fires only
                // when the owner is the one hit; the direct cast throws if the payload is not a
                // DamageResult.
                DamageResult damageResponse = (DamageResult)args;
                if (damageResponse.StateId == BattleTroop.Id)
                {
                    HandleWasAttacked(damageResponse);
                }
            }
            else if (type == BacteriaBattleEventType.BattleTroopWasDamaged)
            {
                DamageResult damageResponse = (DamageResult)args;
                if (damageResponse.StateId == BattleTroop.Id)
                {
                    HandleWasDamaged(damageResponse);
                }
            }
            else if (type == BacteriaBattleEventType.BattleTroopDidAttack)
            {
                // For outgoing attacks the match is on AttackerTroopId, so the owner's attacks on
                // troops and on map entities both reach HandleDidAttack with the trigger taken
                // from the damage result.
                PerformBattleTroopAttackCommand.Response response = (PerformBattleTroopAttackCommand.Response)args;
                var damageResponse = response.Damage;
                if (response.AttackerTroopId == BattleTroop.Id)
                {
                    HandleDidAttack(response.Damage.AttackTrigger, damageResponse);
                }

            }
            else if (type == BacteriaBattleEventType.BattleTroopDidAttackMapEntity)
            {
                PerformBattleMapEntityAttackCommand.Response response = (PerformBattleMapEntityAttackCommand.Response)args;
                var damageResponse = response.Damage;
                if (response.AttackerTroopId == BattleTroop.Id)
                {
                    HandleDidAttack(response.Damage.AttackTrigger, damageResponse);
                }
            }
            else if (type == BacteriaBattleEventType.BattleTroopWasKilled && (args as SongsOfConquest.Common.Battle.IBattleTroopState) == BattleTroop)
            {
                // When the owner dies, a timed bacteria is expired through its reference, while a
                // permanent one cannot expire and is only disabled.
                if (_bacteriaReference.Duration.Type != BacteriaDurationType.Permanent)
                {
                    _bacteriaReference.Duration.Expire();
                }
                else
                {
                    IsEnabled = false;
                }
            }
            else if (type == BacteriaBattleEventType.BattleTroopUsedAbility)
            {
                TroopAbilityActivationBeginCommand.Response response = (TroopAbilityActivationBeginCommand.Response)args;

                if (response.BattleTroopId == BattleTroop.Id)
                {
                    HandleUsedAbility(response.TroopAbility);
                }
            }
            else if (type == BacteriaBattleEventType.BattleRound)
            {
                // Round changes are not tied to any troop, so every instance receives
                // HandleNewRound.
                HandleNewRound();
            }else if (type == BacteriaBattleEventType.BattleTroopMoved)
            {
                // Movement is forwarded for any stack, not only the owner; the moved troop is
                // looked up by Id so the hook receives the facade's troop state together with the
                // path.
                MoveBattleTroopCommand.Response moveResponse = (args as MoveBattleTroopCommand.Response);
                HandleAnyStackMoved(_battleFacade.Troops.Get(moveResponse.Id), moveResponse.Path);
            }
        }
        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args) { }

        /// <summary>
        /// Default hooks do nothing; derived bacterias override the ones they react to.
        /// </summary>
        protected virtual void HandleNewRound() { }
        protected virtual void HandleDidGetTurn() { }
        protected virtual void HandleDidEndTurn() { }
        protected virtual void HandleWasAttacked(DamageResult damageResponse) { }
        protected virtual void HandleWasDamaged(DamageResult damageResponse) { }
        protected virtual void HandleDidAttack(AttackTrigger attackTrigger, DamageResult damageResponse) { }
        protected virtual void HandleUsedAbility(TroopAbilityType abilityType) { }
        protected virtual void HandleAnyStackMoved(IBattleTroopState stackThatMoved, PathNode[] path) { }
    }
}
