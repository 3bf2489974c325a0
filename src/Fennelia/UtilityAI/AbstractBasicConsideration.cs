/*
 * Calculate builds fresh data with CreateData and passes it to the async calculation function if
 * one is set, otherwise to the plain one. It then copies the result into the public score fields.
 * A null result, a result marked indifferent, or no function at all leaves the consideration
 * indifferent, with score 0, multiplier 1 and the default rank.
 */
using System;
using System.Collections;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// A consideration computed by a function over data from CreateData; without a result it is
    /// indifferent.
    /// </summary>
    public abstract class AbstractBasicConsideration<T> : IAiConsideration
    {
        protected Func<T, UtilityCalculation> CalculationFunc { get; set; }

        /// <summary>
        /// Takes precedence over CalculationFunc. The function reports its result through the
        /// callback; if the callback is never called, the result stays null.
        /// </summary>
        protected Func<T, Action<UtilityCalculation>, IEnumerator> AsyncCalculationFunc { get; set; }

        public virtual string DebugName { get; set; }

        public float BaseScore { get; private set; }

        public float Multiplier { get; private set; } = 1f;

        public int SuggestedRank { get; private set; } = UtilityCalculation.DefaultRank;

        public bool IsIndifferent { get; private set; } = true;

        public bool IsPrioritized { get; private set; }

        protected AbstractBasicConsideration(Func<T, UtilityCalculation> calculation)
        {
            CalculationFunc = calculation;
            // GetType gives the runtime type, so a derived consideration is named after itself.
            DebugName = GetType().Name;
        }

        protected abstract T CreateData();

        public IEnumerator Calculate()
        {
            UtilityCalculation result = null;

            if (AsyncCalculationFunc != null)
            {
                // If the callback is called more than once, the last calculation wins. A result
                // set before the function returns counts even when it returns no routine.
                var routine = AsyncCalculationFunc(CreateData(), calculation => result = calculation);
                if (routine != null)
                {
                    // Nested routines are run to their end before the outer one continues.
                    var steps = Core.Coroutines.Flatten(routine);
                    while (steps.MoveNext())
                    {
                        yield return steps.Current;
                    }
                }
            }
            else if (CalculationFunc != null)
            {
                result = CalculationFunc(CreateData());
            }

            Apply(result);
        }

        /// <summary>
        /// Copies the values, so a shared calculation such as Indifferent is never changed.
        /// </summary>
        private void Apply(UtilityCalculation calculation)
        {
            if (calculation == null || calculation.IsIndifferent)
            {
                BaseScore = 0f;
                Multiplier = 1f;
                SuggestedRank = UtilityCalculation.DefaultRank;
                IsIndifferent = true;
                IsPrioritized = false;
                return;
            }

            BaseScore = calculation.Score;
            Multiplier = calculation.Multiplier;
            SuggestedRank = calculation.Rank;
            IsIndifferent = false;
            IsPrioritized = calculation.Prioritize;
        }

        public override string ToString()
        {
            // For example, a score of 0.12345 prints as 0.123.
            return IsIndifferent ? $"{DebugName}: Indifferent" : $"{DebugName}: Score {BaseScore:0.###} Multiplier {Multiplier:0.###} Rank {SuggestedRank}";
        }
    }
}
