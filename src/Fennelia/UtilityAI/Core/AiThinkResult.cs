namespace Fennelia.UtilityAI.Core
{
    /// <summary>
    /// The outcome of one think: the chosen option, or null when none qualified, and whether the
    /// think was aborted. An aborted think carries no option.
    /// </summary>
    public class AiThinkResult
    {
        public IAiOption<IDecisionInput> Option { get; }

        public bool Aborted { get; }

        public AiThinkResult(IAiOption<IDecisionInput> option, bool aborted)
        {
            Option = option;
            Aborted = aborted;
        }
    }
}
