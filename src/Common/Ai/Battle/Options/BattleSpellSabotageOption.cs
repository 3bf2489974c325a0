/*
 * Decides whether the battle AI should cast Sabotage, which uses no target positions. It refuses
 * when the commander is low-aggression or when enemy damage is too small next to ally damage, then
 * counts allies that can currently strike an enemy. FindTargets records in _extraGood whether
 * enough allies are engaged for a strong cast. ExtraGoodToCast only reads that flag, so its answer
 * reflects the latest FindTargets call.
 */
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellSabotageOption : AbstractBattleCastSpellOption
    {
        public BattleSpellSabotageOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        
        protected override SpellTypes SpellType => SpellTypes.Sabotage;
        
        private const float MinAllyEnemyRatio = 0.25f;
        private const int MinAlliesInRangeForNormalCast = 2;
        private const int MinAlliesInRangeForExtraGoodToCast = 4;

        private bool _extraGood = false;
        
        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            // Targets stay null on every path. _extraGood is cleared first so an early return
            // never leaves a stale true from an earlier call.
            targets = null;
            _extraGood = false;
            
            // Verify our aggressiveness
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId)
                .LowAggression)
            {
                return false;
            }
            
            var allies = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId);
            var allyDamage = decisionInput.CalcTotalDamageOfTroops(allies);
            var enemyDamage = decisionInput.CalcTotalDamageOfTroops(BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId));

            // Verify ally/enemy damage balance
            var fraction = (float) enemyDamage / (float) math.max(1, allyDamage);
            // The ratio is enemy damage over ally damage, with ally damage floored at 1 to avoid
            // dividing by zero. Enemy 50 against ally 400 gives 0.125, which is below 0.25, so
            // there is no cast.
            if (fraction < MinAllyEnemyRatio)
            {
                return false;
            }
            
            int numAlliesInRange = 0;
            foreach (var ally in allies)
            {
                // Verify that enemies are in melee reach or that the ally is ranged
                var enemiesAreInMelee = BattleFacade.Level.AllEnemiesWithinMeleeReach(ally).Any();
                // A melee ally only counts when an enemy is already in its melee reach; a ranged
                // ally may instead count through its ranged reach.
                if (!enemiesAreInMelee && !ally.GetIsRanged())
                {
                    continue;
                }
                // Verify that enemies are within ranged attack area
                if (!enemiesAreInMelee && !BattleFacade.Level.AllEnemiesWithinRangedReach(ally).Any())
                {
                    continue;
                }
                numAlliesInRange++;
            }

            // Verify number of allies within attack area
            if (allies.Count() == 1 || numAlliesInRange >= MinAlliesInRangeForNormalCast)
            {
                // A lone ally passes even with nothing in range. Otherwise at least 2 engaged
                // allies are needed, and 4 or more also mark the cast as extra good.
                if (numAlliesInRange >= MinAlliesInRangeForExtraGoodToCast)
                {
                    _extraGood = true;
                }
                return true;
            }
            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}
