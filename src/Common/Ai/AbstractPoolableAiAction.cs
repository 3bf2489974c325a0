/*
 * Base for poolable AI actions. Subclasses decide CanExecute and Execute, Configure stores the
 * blackboard, and Dispose and Reset do nothing unless overridden.
 */
#nullable enable
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractPoolableAiAction : IAiAction, IGenericAutoPoolable
    {
        public virtual int InitialPoolCount { get; } = 1;

        /// <summary>
        /// Null until Configure runs, so subclasses must not read it before then.
        /// </summary>
        protected IBlackboard Blackboard { get; private set; } = null!;
        public abstract bool CanExecute { get; }
        public bool IsEnabled => true;

        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }

        public abstract Async Execute();

        public virtual void Dispose()
        {
        }

        public virtual void Reset()
        {
        }
    }
}
