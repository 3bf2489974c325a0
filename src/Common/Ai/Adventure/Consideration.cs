/*
 * Pooled utility consideration whose scoring is supplied for each use: Reinitialize sets either a
 * synchronous or an asynchronous calculation. Reset, which Dispose also calls, clears both
 * calculations and the debug name before reuse. Its data is always the injected
 * AdventureDecisionInput.
 */
using System;
using System.Collections;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class Consideration : AbstractBasicConsideration<AdventureDecisionInput>, 
        IPoolableAdventureConsideration
    {
        public override string DebugName
        {
            get => _debugName;
            set => _debugName = value;
        }

        public int InitialPoolCount { get; } = 256;

        private const string DefaultDebugName = "Generic consideration";

        [Inject] private AdventureDecisionInput _decisionInput;

        private string _debugName = DefaultDebugName;

        /// <summary>
        /// Starts with a null calculation function; one is set later through Reinitialize.
        /// </summary>
        public Consideration() : base(default(Func<AdventureDecisionInput, UtilityCalculation>))
        {
        }

        public void Reset()
        {
            _debugName = DefaultDebugName;
            CalculationFunc = null;
            AsyncCalculationFunc = null;
        }

        /// <summary>
        /// Sets only CalculationFunc; an AsyncCalculationFunc left from an earlier use stays in
        /// place unless Reset ran first.
        /// </summary>
        public void Reinitialize(Func<AdventureDecisionInput, UtilityCalculation> calculation)
        {
            CalculationFunc = calculation;
        }

        public void Reinitialize(Func<AdventureDecisionInput, Action<UtilityCalculation>, IEnumerator> asyncCalculation)
        {
            AsyncCalculationFunc = asyncCalculation;
        }

        /// <summary>
        /// Returns the same injected instance on every call rather than creating a new object.
        /// </summary>
        protected override AdventureDecisionInput CreateData()
        {
            return _decisionInput;
        }

        public void Dispose()
        {
            Reset();
        }
    }
}
