using System;

namespace Fennelia.Analytics
{
    /// <summary>
    /// An analytics event: its public fields are its data, and key names the event.
    /// </summary>
    [Serializable]
    public abstract class LavaAnalyticsEvent
    {
        public abstract string key { get; }
    }
}
