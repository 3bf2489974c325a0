using System;

namespace Fennelia.UtilityAI
{
    public interface IAiReasonerEvents
    {
        /// <summary>
        /// Raised when a think begins, before any option is gathered.
        /// </summary>
        event Action OnThinkStart;
    }
}
