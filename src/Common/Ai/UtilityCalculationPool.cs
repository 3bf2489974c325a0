using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// A shim class to better enable automated pooling and entity injection
    /// </summary>
    public class UtilityCalculationPool<T> : DecisionPool<IPoolableUtilityCalculation, T>
        where T : class, IGenericAutoPoolable
    {
        public UtilityCalculationPool()
        {
            // Every calculation starts as Discard with weight 1.0 and capacity 40; the pooled type
            // argument is ignored.
            Create = t => new PoolableUtilityCalculation(AiUtilityScore.Discard, 1.0f, 40) as T;
            CreateCommon = t => new PoolableUtilityCalculation(AiUtilityScore.Discard, 1.0f, 40);
        }
    }
}
