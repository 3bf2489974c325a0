using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Options
{
    /// <summary>
    /// Poolable option with a no-op Reset and an InitialPoolCount that is never assigned, so it
    /// stays 0.
    /// </summary>
    public abstract class AbstractPoolableCommonOption<T> : DebuggableWeightedAiOption<T>, IGenericAutoPoolable
        where T : class, IDecisionInput
    {
        public int InitialPoolCount { get; }

        public void Reset()
        {
        }

        /// <summary>
        /// The base option holds nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
