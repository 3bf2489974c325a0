/*
 * A utility calculation that can be pooled. Reset returns it to a discard score, multiplier 1,
 * rank -10 and not indifferent before it is reused. The pool starts with 128 instances.
 */
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    public class PoolableUtilityCalculation : UtilityCalculation, IPoolableUtilityCalculation
    {
        public PoolableUtilityCalculation() : base(AiUtilityScore.Discard)
        {
            
        }

        public PoolableUtilityCalculation(AiUtilityScore score, float multiplier = 1, int rank = 40) : base(score, multiplier, rank)
        {
        }

        public void Reset()
        {
            Score = (float)AiUtilityScore.Discard;
            Multiplier = 1;
            // This reset rank is -10, while the three-argument constructor uses 40 when no rank is
            // given.
            Rank = -10;
            IsIndifferent = false;
        }

        public void Dispose()
        {
           
        }

        public int InitialPoolCount { get; } = 128;
    }
}
