using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Something the AI can carry out; as a knowledge source it is handed the blackboard.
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
