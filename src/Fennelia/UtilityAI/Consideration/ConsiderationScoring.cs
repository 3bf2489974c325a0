using System.Collections.Generic;

namespace Fennelia.UtilityAI.Consideration
{
    /// <summary>
    /// Combines the calculated considerations of an option. Indifferent considerations take no
    /// part in any of these.
    /// </summary>
    public static class ConsiderationScoring
    {
        /// <summary>
        /// The product of the compensated scores times the product of their multipliers; 0 with no
        /// such consideration.
        /// </summary>
        public static float CompensatedProduct(IReadOnlyList<IAiConsideration> considerations)
        {
            var count = 0;
            foreach (var consideration in considerations)
            {
                if (!consideration.IsIndifferent)
                {
                    count++;
                }
            }

            if (count == 0)
            {
                return 0f;
            }

            var score = 1f;
            var multiplier = 1f;
            foreach (var consideration in considerations)
            {
                if (consideration.IsIndifferent)
                {
                    continue;
                }

                score *= new AiUtilityScore(consideration.BaseScore).Compensate(count);
                multiplier *= consideration.Multiplier;
            }

            return score * multiplier;
        }

        /// <summary>
        /// The highest suggested rank; 0 when every consideration is indifferent.
        /// </summary>
        public static int HighestRank(IReadOnlyList<IAiConsideration> considerations)
        {
            var found = false;
            var rank = 0;
            foreach (var consideration in considerations)
            {
                if (consideration.IsIndifferent)
                {
                    continue;
                }

                if (!found || consideration.SuggestedRank > rank)
                {
                    rank = consideration.SuggestedRank;
                    found = true;
                }
            }

            return rank;
        }

        public static bool AnyPrioritized(IReadOnlyList<IAiConsideration> considerations)
        {
            foreach (var consideration in considerations)
            {
                if (!consideration.IsIndifferent && consideration.IsPrioritized)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
