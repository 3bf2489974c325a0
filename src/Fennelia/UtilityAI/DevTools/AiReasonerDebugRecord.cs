using System.Collections.Generic;

namespace Fennelia.UtilityAI.DevTools
{
    /// <summary>
    /// What a reasoner weighed in its latest think: every scored option and the one chosen.
    /// </summary>
    public class AiReasonerDebugRecord
    {
        public IReadOnlyList<IAiOption<IDecisionInput>> ScoredOptions { get; }

        public IAiOption<IDecisionInput> ChosenOption { get; }

        public AiReasonerDebugRecord(IReadOnlyList<IAiOption<IDecisionInput>> scoredOptions, IAiOption<IDecisionInput> chosenOption)
        {
            ScoredOptions = scoredOptions;
            ChosenOption = chosenOption;
        }
    }
}
