/*
 * Decides whether the AI casts BurstOfStrength by counting allied troops that could use it now;
 * neither path sets target tiles, so true comes back with targets still null. The must-cast path
 * needs two allies that hit weakly and are near full size, with an enemy test that depends on the
 * team's aggression. The normal path is skipped under low aggression and needs one ally with an
 * enemy in attack range.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using System.Linq;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellBurstOfStrengthOption : AbstractBattleCastSpellOption
    {
        private const int MustCastTroopsFulfillingRequirementsThreshold = 2;
        private const int NormalCastTroopsFulfillingRequirementsThreshold = 1;
        /// <summary>
        /// Must-cast counts only allies whose maximum damage is at most this and whose size is at
        /// least this fraction of their max size; for example, a max size of 50 gives a floor of
        /// 40, so a stack of 39 is skipped.
        /// </summary>
        private const int MustCastDamageThreshold = 4;
        private const float MustCastSizeThreshold = 0.8f;

        public BattleSpellBurstOfStrengthOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.BurstOfStrength;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            targets = null;

            var aggressor = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId);
            var states = 0;
            foreach (var troop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                if (troop.Stats.Damage.GetValue().max > MustCastDamageThreshold
                    || troop.Stats.Size < (troop.Stats.MaxTroopSize.GetValue() * MustCastSizeThreshold))
                {
                    continue;
                }

                var isRanged = BattleTroopStateExtensions.GetIsRanged(troop);
                // Low aggression requires an enemy already within melee attack range, or ranged
                // attack range for a ranged troop. Otherwise, the test uses melee or ranged reach
                // as if the troop had a fresh turn, with no bonus movement.
                if (aggressor.LowAggression)
                {
                    if (!BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troop).Any()
                        && (!isRanged || !BattleFacade.Level.AllEnemiesWithinRangedAttackRange(troop).Any()))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!BattleFacade.Level.AllEnemiesWithinMeleeReach(troop, fakeFreshTurn: true, bonusMovement: 0).Any()
                        && (!isRanged || !BattleFacade.Level.AllEnemiesWithinRangedReach(troop, fakeFreshTurn: true, bonusMovement: 0).Any()))
                    {
                        continue;
                    }
                }

                states++;
            }

            if (states >= MustCastTroopsFulfillingRequirementsThreshold)
            {
                return true;
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            targets = null;

            // Low aggression rules out a normal cast; otherwise, any ally with an enemy in melee
            // attack range, or in ranged attack range when ranged, is enough.
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression)
            {
                return false;
            }

            var states = 0;
            foreach (var troop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                var isRanged = BattleTroopStateExtensions.GetIsRanged(troop);
                if (!BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troop).Any()
                    && (!isRanged || !BattleFacade.Level.AllEnemiesWithinRangedAttackRange(troop).Any()))
                {
                    continue;
                }

                states++;
            }

            if (states >= NormalCastTroopsFulfillingRequirementsThreshold)
            {
                return true;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
