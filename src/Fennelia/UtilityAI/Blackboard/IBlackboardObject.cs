namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// A piece of knowledge that can be put on a blackboard.
    /// </summary>
    public interface IBlackboardObject
    {
    }
}
