/*
 * Picks enemy ranged troops for the clouding spell, keeping only those whose ranged attack is
 * currently of use to them. FindTargets filters the candidates, sorts them by troop value and
 * hands the ordered list to FinishFindTargetsFromOrderedList. It also stores the candidate count
 * and the highest value, which ExtraGoodToCast reads afterwards, so that method relies on
 * FindTargets having run first.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellCloudedVisionOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// The most valuable candidate must reach this value for any cast, and
        /// MinTroopValueForExtraGood for the extra-good verdict.
        /// </summary>
        private const int MinTroopValueForNormalCast = 2000;
        private const int MinTroopValueForExtraGood = 5000;

        private int _foundTargets;
        private int _highestTroopValue;

        public BattleSpellCloudedVisionOption(
            ICommonBattleFacade battleFacade,
            ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler,
            IFactionLookup factionLookup) : base(
            battleFacade,
            spellsLookup,
            spellHandler,
            factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.SpellOfClouding;

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            var potentialTargets = new List<IBattleTroopState>();
            foreach (var enemy in BattleFacade.Troops.GetAllRangedEnemiesOf(Commander.TeamId))
            {
                // Enemies whose ranged range already carries a negative percent modifier are
                // skipped.
                if (enemy.Stats.RangedAttack.Range.PercentModifier < 0)
                {
                    continue;
                }

                if (!enemy.GetCanAttackRanged())
                {
                    continue;
                }

                // A ranged troop already in melee contact is skipped, as is one with no enemy
                // within ranged attack range.
                var canBeAttackedInMelee = BattleFacade.Level.HasMeleeAttackableEnemiesAtCurrentPosition(enemy);
                if (canBeAttackedInMelee)
                {
                    continue;
                }

                var hasTroopsInAttackRange = BattleFacade.Level.AllEnemiesWithinRangedAttackRange(enemy, true)
                    .Any();
                if (!hasTroopsInAttackRange)
                {
                    continue;
                }

                potentialTargets.Add(enemy);
            }

            _foundTargets = potentialTargets.Count;
            // Reset here so that ExtraGoodToCast does not see a value left from an earlier call
            // when no target is found.
            _highestTroopValue = 0;
            if (_foundTargets == 0)
            {
                return false;
            }

            // Candidates are ordered by troop value, highest first. The highest value is checked
            // against the threshold, and the same ordered list is then passed on as the
            // target priority.
            potentialTargets.Sort((a, b) =>
                FactionLookup.GetTroopValue(b.Reference).CompareTo(FactionLookup.GetTroopValue(a.Reference)));
            _highestTroopValue = FactionLookup.GetTroopValue(potentialTargets[0].Reference);
            if (_highestTroopValue < MinTroopValueForNormalCast)
            {
                return false;
            }

            return decisionInput.FinishFindTargetsFromOrderedList(
                Commander,
                SpellDefinition,
                potentialTargets,
                out targets);
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            var spellDefinition = SpellsLookup.GetSpellDefinition(SpellType);
            // Extra good when the best target is worth at least 5000, or when the spell's target
            // count exceeds one and covers every candidate. Two candidates with three targets
            // qualify; three candidates with two targets do not.
            if (_highestTroopValue >= MinTroopValueForExtraGood)
            {
                return true;
            }

            var amountOfTargets = decisionInput.AmountOfTargets(Commander, spellDefinition);
            if (amountOfTargets > 1 && amountOfTargets >= _foundTargets)
            {
                return true;
            }

            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
