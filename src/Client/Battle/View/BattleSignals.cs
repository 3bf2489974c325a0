/*
 * Turns raw battle damage events into view-level signals. Direct damage from the facade
 * immediately raises OnMapEntityDamage or OnTroopDamage. Spell damage is skipped there and
 * reported instead when the special-effects manager signals a hit on a troop. Troop signals carry
 * a battle outcome computed with the local team's commander first, and once that outcome is
 * decided the stack-size panels are hidden.
 */
using System;
using SongsOfConquest.Client.Battle.Facade;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Client.Battle.View
{
    public class DamagePayload
    {
        public DamageType DamageType;
        public DamageHurtType HurtType;
        public BattleOutcome BattleOutcome;
        /// <summary>
        /// -1 means no troop has been set.
        /// </summary>
        public int DamagedTroopId = -1;
    }

    public class MapEntityDamagePayload
    {
        public DamageType DamageType;
        /// <summary>
        /// Both ids default to -1 until filled from the facade payload.
        /// </summary>
        public int              AttackerId = -1;
        public int              DamagedMapEntityId = -1;
    }

    public class BattleSignals : IInitializable, IDisposable
    {
        [Inject] private IClientBattleFacade _battleFacade;
        [Inject] private ISpecialEffectsManager _effectsManager;
        [Inject] private IBattleViewManager _battleViewManager;
        public Action<DamagePayload> OnTroopDamage { get; set; }
        public Action<MapEntityDamagePayload> OnMapEntityDamage { get; set; }

        [Inject]
        public BattleSignals() {}
        
        public void Initialize()
        {
            _battleFacade.Commands.OnDamage += HandleDamage;
            _effectsManager.OnSpecialEffectDamage += HandleSpecialEffectHit;
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnDamage -= HandleDamage;
            _effectsManager.OnSpecialEffectDamage -= HandleSpecialEffectHit;
        }

        /// <summary>
        /// hitId is treated as a troop id. Hits on troops whose last result was Ranged are not
        /// signalled; all others are reported as Spell, with the hurt type taken from that stored
        /// result.
        /// </summary>
        private void HandleSpecialEffectHit(int hitId)
        {
            var troopView = _battleViewManager.GetTroopView(hitId);
            var battleOutcome = GetBattleOutcome();
            if (troopView != null && troopView.LastDamageResult.Type != DamageType.Ranged)
            {
                OnTroopDamage.SafeInvoke(new DamagePayload { BattleOutcome = battleOutcome, DamagedTroopId = hitId, DamageType = DamageType.Spell, HurtType = troopView.LastDamageResult.HurtType});  
            }
            
            // This check runs even when no troop view matched, so a decisive effect hit still
            // hides the stack sizes.
            if(battleOutcome != BattleOutcome.Inconclusive)
                _battleViewManager.HideStackSizes();
        }

        private void HandleDamage(OnDamagePayload payload)
        {
            var troopView = _battleViewManager.GetTroopView(payload.Result.StateId);
            
            // Spell and barrel-via-spell damage is reported through HandleSpecialEffectHit when
            // the effect lands, so it is not signalled twice.
            if (payload.Result.Type == DamageType.Spell || payload.Result.Type == DamageType.ExplosiveBarrelViaSpell) return;

            var battleOutcome = GetBattleOutcome();
            
            // Map entity damage carries no outcome. The stack-size check below still runs for it.
            if(payload.TargetIsMapEntity)
            {
                OnMapEntityDamage.SafeInvoke(new MapEntityDamagePayload {AttackerId = payload.AttackerId, DamageType =  payload.Result.Type, DamagedMapEntityId = payload.Result.StateId});
            }
            else if (troopView != null)
            {
                // The payload's DamageType is the result's own type.
                OnTroopDamage.SafeInvoke(new DamagePayload { BattleOutcome = battleOutcome, DamagedTroopId = payload.Result.StateId, DamageType = payload.Result.Type, HurtType = payload.Result.HurtType});
            }

            if (battleOutcome != BattleOutcome.Inconclusive)
                _battleViewManager.HideStackSizes();
        }

        /// <summary>
        /// The local team's commander is passed first. If the attacking team is not local, the
        /// arguments are swapped. BattleDamageNumberManager always passes the attacker first.
        /// </summary>
        private BattleOutcome GetBattleOutcome()
        {
            var battleOutcome = BattleOutcome.Inconclusive;
            
            if (_battleFacade.Teams.GetIsLocal(_battleFacade.Teams.AttackingTeam.Id))
            {
                battleOutcome = BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Attacker, _battleFacade.Commanders.Defender, _battleFacade.Troops.All);
            }
            else
            {
                battleOutcome = BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Defender, _battleFacade.Commanders.Attacker, _battleFacade.Troops.All);
            }

            return battleOutcome;
        }
    }
}
