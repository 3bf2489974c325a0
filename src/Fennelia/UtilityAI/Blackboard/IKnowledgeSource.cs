namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// Something that reads or writes the blackboard; Configure hands it the blackboard.
    /// </summary>
    public interface IKnowledgeSource
    {
        void Configure(IBlackboard blackboard);
    }
}
