/*
 * Scores the Rupture spell for the battle AI. The must-cast path looks for an enemy troop that the
 * spell's damage would kill outright without wasting too much of that damage, and picks the one
 * with the highest troop value. The normal path hands target choice to the decision input's
 * most-valuable-enemy search. Each call reads live troop state from the battle facade and the
 * commander's aggression from the blackboard, and nothing is stored between calls.
 */
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellRuptureOption : AbstractBattleCastSpellOption
    {
        public BattleSpellRuptureOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        protected override SpellTypes SpellType => SpellTypes.Rupture;
        
        private const float MaxWastedDamagePercent = 0.6f;
        private const int MaxWastedDamage = 100;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            var damage = decisionInput.GetCustomEffectValue(Commander, SpellDefinition, GenericBacteriaCustomEffect.Damage);
            var aggressionModifier = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).VeryLowAggression ? 0.15f : 0f;
            // The waste limit is the tighter of two caps. For 200 damage and no modifier, the
            // share cap allows 120 but MaxWastedDamage stops at 100. A very low aggression
            // commander adds 0.15 to the share (200 × 0.75 = 150), which loosens only the
            // percentage cap.
            var maxWastedDamage = (int)(damage * (MaxWastedDamagePercent + aggressionModifier));
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            var isOneVsOne = enemies.Count() == 1;
            // Starting at int.MinValue means the first killable enemy always becomes the current
            // best.
            var bestValue = int.MinValue;
            IBattleTroopState bestTarget = null;
            foreach (var enemy in enemies)
            {
                if (!decisionInput.WillKill(enemy, damage))
                {
                    continue;
                }

                // With a single enemy left, any killing blow is accepted regardless of how much
                // damage overshoots.
                if (!isOneVsOne)
                {
                    var damageWasted = decisionInput.DamageWasted(enemy, damage);
                    if (damageWasted > maxWastedDamage || damageWasted > MaxWastedDamage)
                    {
                        continue;
                    }
                }

                var enemyValue = decisionInput.GetTroopValue(enemy);
                if (enemyValue > bestValue)
                {
                    bestValue = enemyValue;
                    bestTarget = enemy;
                }
            }

            if (bestTarget != null)
            {
                // Only one position is returned, the tile of the chosen enemy.
                targets = new[] { bestTarget.Position };
                return true;
            }

            targets = null;
            return false;
        }
        
        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            return decisionInput.FindMostValuableEnemyTarget(Commander, SpellDefinition, out targets);
        }
        
        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return true;
        }

        protected override bool CanSaveFor => true;
    }
}
