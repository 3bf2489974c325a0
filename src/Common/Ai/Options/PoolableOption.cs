/*
 * A base for pooled AI options that draw considerations and utility calculations from an injected
 * pool. Considerations taken through Take join the option's Considerations list. Calculations from
 * TakeCalculation come back with rank, score and multiplier already set.
 */
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Options
{
    public abstract class PoolableOption<T> : DebuggableWeightedAiOption<T>, IGenericAutoPoolable
        where T : class, IDecisionInput
    {
        [Inject]
        protected IAiPool AiPool = null!;

        [Inject]
        protected IAiFactoryCollection AiFactory = null!;

        public virtual int InitialPoolCount => 1;

        public virtual void Reset()
        {
        }

        /// <summary>
        /// The base option holds nothing to release; options that hold actions or other pooled
        /// parts release them here.
        /// </summary>
        public virtual void Dispose()
        {
        }

        protected TConsideration? Take<TConsideration>() where TConsideration : class, IGenericAutoPoolable, IAiConsideration
        {
            // A null result from the pool is returned as is and not added, so callers must check
            // for null.
            var consideration = AiPool.Consideration.Take<TConsideration>();
            if (consideration != null)
            {
                Considerations.Add(consideration);
                return consideration;
            }

            return null;
        }

        protected UtilityCalculation TakeCalculation(int initialRank = 40)
        {
            // All three values are set on each take, so nothing carries over from the pooled
            // object's earlier state; the rank defaults to 40 and the multiplier to 1.
            var calculation = AiPool.UtilityCalculation.Take<PoolableUtilityCalculation>();
            calculation.Rank = initialRank;
            calculation.Score = (float)AiUtilityScore.Default;
            calculation.Multiplier = 1;
            return calculation;
        }
    }
}
