using System;
using System.Collections;
using System.Collections.Generic;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// A choice the reasoner can make: an action with the considerations that rate it.
    /// </summary>
    public interface IAiOption<out T> : IAiAction
    {
        List<IAiConsideration> Considerations { get; }

        float Score { get; }

        int Rank { get; }

        /// <summary>
        /// True when a non-indifferent consideration prioritised the option, which puts it ahead of
        /// every option that is not prioritised.
        /// </summary>
        bool IsPrioritized { get; }

        IAiConsideration Consider(string description, Func<T, UtilityCalculation> func = null);

        /// <summary>
        /// Builds the considerations afresh and calculates them, stepped like a coroutine.
        /// </summary>
        IEnumerator EvaluateConsiderations();
    }
}
