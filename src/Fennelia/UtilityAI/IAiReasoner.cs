using Fennelia.UtilityAI.Core;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Picks the best option for a context.
    /// </summary>
    public interface IAiReasoner<in T>
    {
        /// <summary>
        /// Gathers and scores the options for the context and completes with the best one. Only
        /// options scoring above initialScore can be chosen.
        /// </summary>
        Async<AiThinkResult> Think(T context, float initialScore = 0f);

        /// <summary>
        /// Stops a running think, which then completes as aborted. Does nothing when idle.
        /// </summary>
        void Abort(AbortMode mode = AbortMode.Immediate);
    }
}
