using System.Collections;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// One factor of an option's utility. Calculate fills the values below from the latest
    /// calculation.
    /// </summary>
    public interface IAiConsideration
    {
        string DebugName { get; }

        float BaseScore { get; }

        float Multiplier { get; }

        int SuggestedRank { get; }

        bool IsIndifferent { get; }

        bool IsPrioritized { get; }

        /// <summary>
        /// Runs the calculation; it may take several steps, so it is stepped like a coroutine.
        /// </summary>
        IEnumerator Calculate();
    }
}
