using Fennelia.UtilityAI.DevTools;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Lets tools inspect what a reasoner weighed in its latest think.
    /// </summary>
    public interface IAiDebugger
    {
        /// <summary>
        /// Null until a think has completed without being aborted.
        /// </summary>
        AiReasonerDebugRecord LastThink { get; }
    }
}
