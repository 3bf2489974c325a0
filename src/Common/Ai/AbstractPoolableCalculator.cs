/*
 * Base for pooled need calculators. Subclasses implement Calculate to set NeedScore,
 * NeedMultiplier and NeedRank, which start at multiplier 1 and rank 40.
 * AbstractPoolableCommonCalculator adds no members.
 */
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractPoolableCalculator : AbstractGenericAutoPoolable, IAiNeedCalculator
    {
        public AiUtilityScore NeedScore { get; protected set; }
        
        public float NeedMultiplier { get; protected set; } = 1f;
        
        public int NeedRank { get; protected set; } = 40;
        
        public abstract void Calculate();
    }

    public abstract class AbstractPoolableCommonCalculator : AbstractPoolableCalculator
    {
        
    }
}
