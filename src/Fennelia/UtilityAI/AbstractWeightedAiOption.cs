using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.UtilityAI.Consideration;
using Fennelia.UtilityAI.Settings;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Base option: its considerations, added through Consider, are calculated a few per frame.
    /// </summary>
    public abstract class AbstractWeightedAiOption<T> : IAiOption<T>, IKnowledgeSource
    {
        public List<IAiConsideration> Considerations { get; } = new List<IAiConsideration>();

        public OptionCalculationMode Mode { get; set; } = OptionCalculationMode.Product;

        /// <summary>
        /// Raised after each consideration is calculated.
        /// </summary>
        public event Action<IAiConsideration> OnConsiderationCalculated;

        public virtual bool CanExecute => true;

        protected IBlackboard Blackboard { get; private set; }

        /// <summary>
        /// The number of considerations calculated before the evaluation waits for the next frame.
        /// </summary>
        protected virtual float MinConsiderationsPerFrame => ProcessingDefaults.MinConsiderationsPerFrame;

        public virtual float Score => ConsiderationScoring.CompensatedProduct(Considerations);

        public int Rank => ConsiderationScoring.HighestRank(Considerations);

        public bool IsPrioritized => ConsiderationScoring.AnyPrioritized(Considerations);

        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }

        public abstract Async Execute();

        public abstract IAiConsideration Consider(string description, Func<T, UtilityCalculation> func = null);

        public abstract IAiConsideration ConsiderAsync(string description, Func<T, Action<UtilityCalculation>, IEnumerator> func);

        protected abstract void InitConsiderations();

        /// <summary>
        /// Whether calculating can stop after this consideration because the result is settled.
        /// </summary>
        protected virtual bool BreakEarly(IAiConsideration consideration)
        {
            return Mode == OptionCalculationMode.Product
                   && !consideration.IsIndifferent
                   && (consideration.Multiplier == 0f || consideration.BaseScore <= 0f);
        }

        public IEnumerator EvaluateConsiderations()
        {
            Considerations.Clear();
            InitConsiderations();

            // Considerations added while calculating are left out; the list is fixed here.
            var considerations = Considerations.ToArray();
            var calculatedThisFrame = 0;

            foreach (var consideration in considerations)
            {
                var steps = Core.Coroutines.Flatten(consideration.Calculate());
                while (steps.MoveNext())
                {
                    yield return steps.Current;
                }

                OnConsiderationCalculated?.Invoke(consideration);

                if (BreakEarly(consideration))
                {
                    // The rest are not calculated, so they must not count in the score.
                    var index = Array.IndexOf(considerations, consideration);
                    Considerations.RemoveRange(index + 1, Considerations.Count - index - 1);
                    yield break;
                }

                calculatedThisFrame++;
                if (calculatedThisFrame >= MinConsiderationsPerFrame)
                {
                    calculatedThisFrame = 0;
                    yield return null;
                }
            }
        }
    }
}
