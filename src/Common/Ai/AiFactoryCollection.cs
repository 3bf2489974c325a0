/*
 * Holds the factories for considerations, actions, options and need calculators, each set once
 * through the constructor. Pools such as ActionPool and CalculatorPool pick their factory from
 * here by property, and the adventure debug container uses Calculator directly.
 */
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    public class AiFactoryCollection : IAiFactoryCollection
    {
        public IGenericFactory<IAiConsideration> Consideration { get; }
        
        public IGenericFactory<IAiAction> Action { get; }
        
        public IGenericFactory<IAiOption<IDecisionInput>> Option { get; }
        
        public IGenericFactory<IAiNeedCalculator> Calculator { get; }

        public AiFactoryCollection(IGenericFactory<IAiConsideration> consideration, IGenericFactory<IAiAction> action,
            IGenericFactory<IAiOption<IDecisionInput>> option, IGenericFactory<IAiNeedCalculator> calculator)
        {
            Consideration = consideration;
            Action = action;
            Option = option;
            Calculator = calculator;
        }
    }
}
