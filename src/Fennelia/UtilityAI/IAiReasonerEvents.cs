using System;
using Fennelia.UtilityAI.Core;

namespace Fennelia.UtilityAI
{
    public interface IAiReasonerEvents
    {
        /// <summary>
        /// Raised when a think begins, before any option is gathered.
        /// </summary>
        event Action OnThinkStart;

        /// <summary>
        /// Raised when a think ends, with its outcome.
        /// </summary>
        event Action<AiThinkResult> OnThinkComplete;
    }
}
