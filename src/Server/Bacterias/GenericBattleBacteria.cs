/*
 * Runs a bacteria's configured custom effect on a battle troop or battle map entity. The effect
 * fires on infection when ExecuteOnInfection is set, and at the start of the owner's turn. It is
 * turned into command requests queued in BacteriaSystemChangeSet, and _lastExecutionRound limits
 * it to once per round. Enabling and disabling add and remove troop restrictions for the two
 * restriction effects. An attack, map-entity attack or ability use by the owning troop expires an
 * InvulnerableRestriction bacteria. Ids, rounds and team lookups come from the battle facade.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    public class GenericBattleBacteria : GenericBacteria
    {
        private IServerBattleFacade _battleFacade;
        /// <summary>
        /// Passed to the damage and attack requests as their source bacteria type.
        /// </summary>
        private BacteriaTypes _bacteriaType;
        /// <summary>
        /// The round in which the effect last ran. The initial -1 lets the first run through, as
        /// long as round numbers are not negative.
        /// </summary>
        private int _lastExecutionRound = -1;

        public GenericBattleBacteria(List<BacteriaModifierData> modifierData, IServerBattleFacade battleFacade,
            GenericBacteriaCustomEffectData customEffectData, BacteriaTypes bacteriaType) : base(modifierData, customEffectData)
        {
            _battleFacade = battleFacade;
            _bacteriaType = bacteriaType;
        }
        
        protected override int GetUniqueId()
        {
            return _battleFacade.GenerateUniqueId();
        }

        protected override int GetTeamIdForOwner()
        {
            return _battleFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override int GetCurrentRoundNumber()
        {
            return _battleFacade.Queue.CurrentRound;
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            // Base handling runs first; the cases below add effect-specific reactions.
            base.HandleBacteriaBattleEvent(type, args);
            switch (type)
            {
                case BacteriaBattleEventType.BattleTurnStarted:
                {
                    // For a turn start, the argument must be the owner whose turn began. Anything
                    // else throws instead of being ignored.
                    var owner = args as IBacteriaOwner ?? throw new System.InvalidOperationException(
                        $"Unexpected argument {args} for {nameof(BacteriaBattleEventType)}: {System.Enum.GetName(typeof(BacteriaBattleEventType), type)}");
                    HandleNewTurn(owner);
                    break;
                }
                case BacteriaBattleEventType.BattleTroopDidAttack:
                {
                    var response = args as PerformBattleTroopAttackCommand.Response ??
                                   throw new System.InvalidOperationException(
                                       $"Unexpected argument {args} for {nameof(BacteriaBattleEventType)}: {System.Enum.GetName(typeof(BacteriaBattleEventType), type)}");
                    // The acting troop is looked up by id so DisableInvulnerable can compare it
                    // with this bacteria's owner. The map-entity attack and ability cases below do
                    // the same.
                    var attacker = _battleFacade.Troops.Get(response.AttackerTroopId);
                    DisableInvulnerable(attacker);
                    break;
                }
                case BacteriaBattleEventType.BattleTroopDidAttackMapEntity:
                {
                    var response = args as PerformBattleMapEntityAttackCommand.Response ??
                                   throw new System.InvalidOperationException(
                                       $"Unexpected argument {args} for {nameof(BacteriaBattleEventType)}: {System.Enum.GetName(typeof(BacteriaBattleEventType), type)}");
                    var attacker = _battleFacade.Troops.Get(response.AttackerTroopId);
                    DisableInvulnerable(attacker);
                    break;
                }
                case BacteriaBattleEventType.BattleTroopUsedAbility:
                {
                    var response = args as TroopAbilityActivationBeginCommand.Response ??
                                   throw new System.InvalidOperationException(
                                       $"Unexpected argument {args} for {nameof(BacteriaBattleEventType)}: {System.Enum.GetName(typeof(BacteriaBattleEventType), type)}");
                    var attacker = _battleFacade.Troops.Get(response.BattleTroopId);
                    DisableInvulnerable(attacker);
                    break;
                }
            }
        }

        private void DisableInvulnerable(Common.Battle.IBattleTroopState troop)
        {
            // Acting offensively ends invulnerability. The duration is expired only when the
            // acting troop equals the owner and the effect is InvulnerableRestriction.
            if (RegisteredOwner != null && RegisteredOwner.Equals(troop) &&
                CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.InvulnerableRestriction)
            {
                _bacteriaReference.Duration.Expire();
            }
        }

        #region INIT AND ENABLE

        protected override void HandleInitialize()
        {
            base.HandleInitialize();
            
            // Running on infection also stamps _lastExecutionRound, so the owner's turn later in
            // the same round does not run it again.
            if (CustomEffectData.ExecuteOnInfection)
            {
                ExecuteCustomEffect(RegisteredOwner);
            }
            else
            {
                // Without immediate execution, the current round is stamped. Example: infected in
                // round 3, the owner's turn in round 3 is skipped and the first run happens in
                // round 4.
                _lastExecutionRound = _battleFacade.Queue.CurrentRound;
            }
        }

        protected override void HandleEnabled()
        {
            base.HandleEnabled();
            // Only the two restriction effects need work on enable. AddRestriction throws if the
            // owner is not a troop.
            switch (CustomEffectData.CustomEffect)
            {
                case GenericBacteriaCustomEffect.InvulnerableRestriction:
                    AddRestriction(BattleTroopRestriction.Invulnerable);
                    break;
                case GenericBacteriaCustomEffect.MagicImmunityRestriction:
                    AddRestriction(BattleTroopRestriction.MagicImmunity);
                    break;
            }
        }
        
        protected override void HandleDisabled()
        {
            base.HandleDisabled();
            // Mirrors HandleEnabled, so a restriction added on enable is removed on disable.
            switch (CustomEffectData.CustomEffect)
            {
                case GenericBacteriaCustomEffect.InvulnerableRestriction:
                    RemoveRestriction(BattleTroopRestriction.Invulnerable);
                    break;
                case GenericBacteriaCustomEffect.MagicImmunityRestriction:
                    RemoveRestriction(BattleTroopRestriction.MagicImmunity);
                    break;
            }
        }

        #endregion
        
        
        
        #region RESTRICTIONS

        private void AddRestriction(BattleTroopRestriction restriction)
        {
            var troop = RegisteredOwner as Common.Battle.IBattleTroopState;
            if (troop == null)
            {
                throw new System.InvalidOperationException($"Cannot execute custom effect ({CustomEffectData.CustomEffect}) if owner is not a {nameof(Common.Battle.IBattleTroopState)}!");
            }

            // The restriction is requested through the change set, not applied here.
            BacteriaSystemChangeSet.AddRequest(new AddBattleTroopRestrictionCommand.Request(troop.Id, restriction));
        }

        private void RemoveRestriction(BattleTroopRestriction restriction)
        {
            var troop = RegisteredOwner as Common.Battle.IBattleTroopState;
            if (troop == null)
            {
                throw new System.InvalidOperationException($"Cannot remove custom effect ({CustomEffectData.CustomEffect}) if owner is not a {nameof(Common.Battle.IBattleTroopState)}!");
            }

            BacteriaSystemChangeSet.AddRequest(new RemoveBattleTroopRestrictionCommand.Request(troop.Id, restriction));
        }
        
        #endregion



        #region CUSTOMEFFECT LOGIC

        private void HandleNewTurn(IBacteriaOwner owner)
        {
            // Turn starts of other owners, or a turn start with no registered owner, are ignored.
            // The comparison is by reference.
            if (RegisteredOwner == null || owner != RegisteredOwner)
            {
                return;
            }

            ExecuteCustomEffect(owner);
        }

        private void ExecuteCustomEffect(IBacteriaOwner owner)
        {
            // None and Aura queue nothing here, and they return before the round stamp.
            if (CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.None ||
                CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Aura)
            {
                return;
            }

            // Troops are matched first, so an owner that is both a troop and a map entity gets
            // troop effects.
            switch (owner)
            {
                case Common.Battle.IBattleTroopState troop:
                    ExecuteTroopCustomEffect(troop);
                    break;
                case IMapEntityState mapEntity:
                    ExecuteMapEntityCustomEffect(mapEntity);
                    break;
                default:
                    // Other owner types only log a warning, and no round stamp is made.
                    Debug.LogWarning($"Cannot execute custom effect ({CustomEffectData.CustomEffect}) for {owner.GetType().Name}!");
                    break;
            }
        }

        private void ExecuteTroopCustomEffect(Common.Battle.IBattleTroopState troop)
        {
            //CustomEffect should only be executed once
            if (_lastExecutionRound == _battleFacade.Queue.CurrentRound)
            {
                return;
            }
            // The stamp is set before any request is queued, even for effects with no case below.
            _lastExecutionRound = _battleFacade.Queue.CurrentRound;

            // Scaling uses the caster information stored on this bacteria's reference, not the
            // current caster state.
            var customEffectValue = CustomEffectData.GetScaledCustomEffectValue(_bacteriaReference.CasterInformation);
            switch (CustomEffectData.CustomEffect)
            {
                case GenericBacteriaCustomEffect.Damage:
                    // Damage and KillAmount carry the configured damage type; the damage request
                    // also names this bacteria type as its source.
                    BacteriaSystemChangeSet.AddRequest(new DamageBattleTroopCommand.Request(troop.Id, customEffectValue, CustomEffectData.DamageType, -1, false, _bacteriaType));
                    break;
                case GenericBacteriaCustomEffect.KillAmount:
                    BacteriaSystemChangeSet.AddRequest(new KillBattleTroopCommand.Request(troop.Id, customEffectValue, CustomEffectData.DamageType));
                    break;
                case GenericBacteriaCustomEffect.Refresh:
                    // Refresh and Weary both receive the current round and the queue's last
                    // end-turn round.
                    BacteriaSystemChangeSet.AddRequest(new RefreshBattleTroopCommand.Request(troop.Id, _battleFacade.Queue.CurrentRound, _battleFacade.Queue.LastEndTurnRound));
                    break;
                case GenericBacteriaCustomEffect.Weary:
                    BacteriaSystemChangeSet.AddRequest(new WearyBattleTroopCommand.Request(troop.Id, _battleFacade.Queue.CurrentRound, _battleFacade.Queue.LastEndTurnRound));
                    break;
                case GenericBacteriaCustomEffect.TargetAdjacent:
                    BacteriaSystemChangeSet.AddRequest(new AttackAdjacentBattleTroopCommand.Request(troop.Id, _bacteriaType));
                    break;
                case GenericBacteriaCustomEffect.ChainFromTarget:
                    // The secondary value goes before the scaled primary value, and the damage
                    // type is always Spell whatever _damageType is set to.
                    BacteriaSystemChangeSet.AddRequest(new AttackChainFromTargetCommand.Request(troop.Id,
                        CustomEffectData.SecondaryCustomEffectValue, customEffectValue, Common.Battle.DamageType.Spell, _bacteriaType));
                    break;
                case GenericBacteriaCustomEffect.Push:
                    // Push is the only effect given the raw configured value, with no scaling or
                    // spell power.
                    BacteriaSystemChangeSet.AddRequest(new PushBattleTroopCommand.Request(troop.Id, CustomEffectData.CustomEffectValue));
                    break;
                case GenericBacteriaCustomEffect.GenerateEssence:
                    BacteriaSystemChangeSet.AddRequest(new TroopGenerateEssenceCommand.Request(troop.Id, -1, true));
                    break;
            }
        }

        private void ExecuteMapEntityCustomEffect(IMapEntityState mapEntity)
        {
            // Map entities react only to Damage. Other effects return before the round stamp, so
            // they never block a later run.
            if (CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.Damage)
            {
                return;
            }
            
            //CustomEffect should only be executed once
            if (_lastExecutionRound == _battleFacade.Queue.CurrentRound)
            {
                return;
            }
            _lastExecutionRound = _battleFacade.Queue.CurrentRound;

            var customEffectValue = CustomEffectData.GetScaledCustomEffectValue(_bacteriaReference.CasterInformation);
            // Map entity damage is always typed Spell and is scaled the same way as troop damage.
            BacteriaSystemChangeSet.AddRequest(new DamageBattleMapEntityCommand.Request(mapEntity.Id, customEffectValue, -1, 
                Common.Battle.DamageType.Spell, false));
        }

        #endregion
    }
}
