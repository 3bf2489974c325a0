/*
 * Picks a Poisoned Cloud position through FindBestPositionWithoutFriendlyFire. The must-cast path
 * needs at least two targets and passes EnemyIsRanged to the search. The normal path accepts one
 * target and sets _extraGood when the search reports two or more hits. ExtraGoodToCast returns
 * that flag, so it reflects the last FindTargets call.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellPoisonCloudOption : AbstractBattleCastSpellOption
    {
        private const int MinNumberOfTargets = 1;
        private const int ExtraGoodNumberOfTargets = 2;
        private const int MustCastNumberOfTargets = 2;

        private bool _extraGood;

        public BattleSpellPoisonCloudOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.PoisonedCloud;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // The search result is an int2 position, converted to Vector2Int for the target array.
            // A null result means no position met the required count.
            int2? bestPosition = decisionInput.FindBestPositionWithoutFriendlyFire(Commander, SpellDefinition,
                MustCastNumberOfTargets, out var casterHits, EnemyIsRanged);

            if (bestPosition.HasValue)
            {
                targets = new[] { bestPosition.Value.ToVector2Int() };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passed as the extra argument to the must-cast search, letting it judge enemies by
        /// whether they are ranged.
        /// </summary>
        private bool EnemyIsRanged(IBattleTroopState enemy) => enemy.GetIsRanged();

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            // Reset first, so a failed search never leaves an earlier true in place.
            _extraGood = false;

            int2? bestPosition = decisionInput.FindBestPositionWithoutFriendlyFire(Commander, SpellDefinition,
                MinNumberOfTargets, out var casterHits);

            if (bestPosition.HasValue)
            {
                // casterHits comes from the same search. For example, a count of 2 meets
                // ExtraGoodNumberOfTargets.
                if (casterHits.Count >= ExtraGoodNumberOfTargets)
                {
                    _extraGood = true;
                }

                targets = new[] { bestPosition.Value.ToVector2Int() };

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
