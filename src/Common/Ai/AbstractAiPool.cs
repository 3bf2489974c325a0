/*
 * Gathers five decision pools that subclasses supply and exposes each one through a matching
 * public property. Recycle calls Recycle on each pool in turn: action, option, calculator,
 * consideration, then utility calculation. It returns the total number of objects recycled across
 * all five pools.
 */
namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractAiPool : IDebuggableAiPool, IAiPool
    {
        protected abstract IDecisionPool ActionPool { get; }
        
        protected abstract IDecisionPool OptionPool { get; }
        
        protected abstract IDecisionPool CalculatorPool { get; }

        protected abstract IDecisionPool ConsiderationPool { get; }
        
        protected abstract IDecisionPool UtilityCalculationPool { get; }
        
        public IDecisionPool Action { get => ActionPool; }
        
        public IDecisionPool Option { get => OptionPool; }
        
        public IDecisionPool Calculator { get => CalculatorPool; }
        
        public IDecisionPool Consideration { get => ConsiderationPool; }

        public IDecisionPool UtilityCalculation { get => UtilityCalculationPool; }
        public int Recycle()
        {
            return RecycleAll();
        }
        
        private int RecycleAll()
        {
            var numActionRecycled = ActionPool.Recycle();
            
            var numOptionsRecycled = OptionPool.Recycle();
            
            var numCalculatorsRecycled = CalculatorPool.Recycle();

            var numConsiderationsRecycled = ConsiderationPool.Recycle();
            
            var numCalculationsRecycled = UtilityCalculationPool.Recycle();
            
            // The result is a plain sum, so a caller cannot tell which pool the recycled objects
            // came from.
            return numActionRecycled + numOptionsRecycled + numCalculatorsRecycled + numConsiderationsRecycled + numCalculationsRecycled;
        }
    }
}
