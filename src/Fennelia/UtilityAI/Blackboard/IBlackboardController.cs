namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// Connects knowledge sources to the blackboard.
    /// </summary>
    public interface IBlackboardController
    {
        /// <summary>
        /// Registers the source and hands it the blackboard; a source already registered is left
        /// as it is.
        /// </summary>
        void Add(IKnowledgeSource knowledgeSource);
    }
}
