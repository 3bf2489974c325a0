using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Something the AI can carry out. Every action is a knowledge source, so the factory that
    /// creates it hands it the blackboard; an action without its own IsEnabled and Configure is
    /// always enabled and has no use for the blackboard.
    /// </summary>
    public interface IAiAction : IKnowledgeSource
    {
        bool CanExecute { get; }

        /// <summary>
        /// Completes once the action has finished.
        /// </summary>
        Async Execute();

        void IKnowledgeSource.Configure(IBlackboard blackboard)
        {
            // Nothing to keep: this action does not read or write the blackboard.
        }
    }
}
