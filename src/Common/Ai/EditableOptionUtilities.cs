/*
 * Takes a pooled utility calculation and resets its rank (40 by default) and its multiplier to 1,
 * so a reused object does not keep old values. The score is not reset, so callers such as Evaluate
 * set it.
 */
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    public static class EditableOptionUtilities
    {
        public static UtilityCalculation TakeCalculation(this IAiPool aiPool, int initialRank = 40)
        {
            var calculation = aiPool.UtilityCalculation.Take<PoolableUtilityCalculation>();
            calculation.Rank = initialRank;
            calculation.Multiplier = 1;
            return calculation;
        }
    }
}
