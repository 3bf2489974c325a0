/*
 * Decides whether to cast Rapid Fire, a spell that takes no tile: targets is always left null. The
 * must-cast path checks ranged allies' current stack sizes against percentage tiers. It passes
 * when one troop is at 90% of its maximum size or more, two at 60%, three at 40%, or four at 20%.
 * The normal path casts when any ally can currently make a ranged attack. The option never reports
 * extra good.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellRapidFireOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// Paired by index with MustCastRequiredTroops: the tier at index i needs that many troops.
        /// </summary>
        private readonly float[] MustCastSizeThresholds = { 90, 60, 40, 20 };
        private readonly float[] MustCastRequiredTroops = { 1, 2, 3, 4 };

        public BattleSpellRapidFireOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.RapidFire;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            var sizeThresholdResults = new int[MustCastSizeThresholds.Length];

            foreach (IBattleTroopState troop in BattleFacade.Troops.GetAllRangedAlliesOf(Commander.TeamId))
            {
                int troopSize = troop.Stats.Size;
                int maxSize = troop.Stats.MaxTroopSize.GetValue();

                // Checks tiers from the lowest percentage upward and stops at the first one
                // missed. For example, a troop at 50 of 100 counts for 20% and 40% but not for
                // 60%.
                for (int i = MustCastSizeThresholds.Length - 1; i >= 0; i--)
                {
                    if (troopSize < maxSize * MustCastSizeThresholds[i] / 100f)
                    {
                        break;
                    }

                    sizeThresholdResults[i]++;
                }
            }

            // Any one satisfied tier is enough. For example, two troops at 70% fill the 60% tier
            // with 2 ≥ 2.
            for (int i = 0; i < MustCastSizeThresholds.Length; i++)
            {
                if (sizeThresholdResults[i] >= MustCastRequiredTroops[i])
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            return BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId).Any(t => t.GetCanAttackRanged());
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
