/*
 * A decision pool for need calculators. Both delegates build through the calculator factory and
 * cast to T or to AbstractPoolableCommonCalculator, and a failed cast yields null.
 */
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CalculatorPool<T> : DecisionPool<AbstractPoolableCommonCalculator, T> where T : AbstractPoolableCalculator
    {
        [Inject] private IAiFactoryCollection _aiFactory;
        
        public CalculatorPool()
        {
            Create = t => _aiFactory.Calculator.Create(t) as T;
            CreateCommon = t => _aiFactory.Calculator.Create(t) as AbstractPoolableCommonCalculator;
        }
    }
}
