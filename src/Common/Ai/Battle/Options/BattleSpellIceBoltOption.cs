/*
 * Chooses an enemy for Ice Bolt. The must-cast check looks for the most valuable enemy the bolt
 * would kill outright without wasting too much of its damage. FindTargets simply picks the most
 * valuable enemy. It records in _extraGood whether that target is worth at least 2000 or is the
 * only enemy, and ExtraGoodToCast returns that flag.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellIceBoltOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// Largest share of the bolt's damage that may go beyond what the target needs to die. Very
        /// low aggression raises it to 0.75.
        /// </summary>
        private const float MaxWastedDamage = 0.6f;
        private const int NormalCastExtraGoodGoldValueThreshold = 2000;
        private bool _extraGood;
        
        public BattleSpellIceBoltOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.IceBolt;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            var damage = decisionInput.GetCustomEffectValue(Commander, SpellDefinition,
                GenericBacteriaCustomEffect.Damage);
            var veryLowAggression = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId).VeryLowAggression;
            var maxWastedDamage = MaxWastedDamage + (veryLowAggression ? 0.15f : 0f);
            // Example: 100 damage allows 60 wasted, or 75 at very low aggression. The product is
            // truncated to an int.
            var maxDamageWasted = (int)(damage * maxWastedDamage);

            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            // Counted once here so that the per-enemy waste check below can drop its limit when
            // only one enemy remains.
            var singleEnemy = enemies.Count() == 1;

            var max = int.MinValue;
            IBattleTroopState mostValuable = null;
            foreach (var enemy in enemies)
            {
                if (!decisionInput.WillKill(enemy, damage))
                    continue;
                    
                // With a single enemy left, any kill is accepted regardless of how much damage is
                // wasted.
                if (!singleEnemy && decisionInput.DamageWasted(enemy, damage) > maxDamageWasted)
                    continue;
                    
                var value = decisionInput.GetTroopValue(enemy);
                // The strict comparison keeps the first enemy found when two enemies tie in value.
                if (value <= max)
                    continue;

                max = value;
                mostValuable = enemy;
            }

            if (mostValuable != null)
            {
                targets = new [] { mostValuable.Position };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            // Reset before searching so that ExtraGoodToCast never reports a flag left over from
            // an earlier call.
            _extraGood = false;
            
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            var max = int.MinValue;
            IBattleTroopState mostValuable = null;
            // This picks the most valuable enemy with no kill requirement.
            foreach (var enemy in enemies)
            {
                var value = decisionInput.GetTroopValue(enemy);
                if (value <= max)
                    continue;

                max = value;
                mostValuable = enemy;
            }

            if (mostValuable == null) 
                return false;

            if (enemies.Count() == 1 || max >= NormalCastExtraGoodGoldValueThreshold)
            {
                _extraGood = true;
            }

            targets = new[] { mostValuable.Position };
            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}
