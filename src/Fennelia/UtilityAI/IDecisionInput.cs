namespace Fennelia.UtilityAI
{
    /// <summary>
    /// The data an option's considerations read when they are calculated.
    /// </summary>
    public interface IDecisionInput
    {
    }
}
