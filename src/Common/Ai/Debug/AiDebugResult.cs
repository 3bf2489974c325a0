/*
 * Holds a list of AI options together with the one chosen as best. Both are set in the constructor
 * and cannot be changed from outside.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Debug
{
    public struct AiDebugResult
    {
        public List<IAiOption<IDecisionInput>> Utilities { get; private set; }
        public IAiOption<IDecisionInput> BestOption { get; private set; }

        public AiDebugResult(List<IAiOption<IDecisionInput>> utilities, IAiOption<IDecisionInput> bestOption)
        {
            Utilities = utilities;
            BestOption = bestOption;
        }
    }
}
