namespace Fennelia.Analytics
{
    /// <summary>
    /// Sends analytics events by importance. Each importance has a share (0 to 1) of sessions
    /// that send it; custom events can be switched off entirely.
    /// </summary>
    public interface ILavaAnalytics
    {
        bool CanSendCustomEvents { get; set; }
        float AllowedVitalPercentage { get; set; }
        float AllowedSignificantPercentage { get; set; }
        float AllowedMinorPercentage { get; set; }

        bool IsInitialized();

        void SendVitalEvent(LavaAnalyticsEvent analyticsEvent);
        void SendSignificantEvent(LavaAnalyticsEvent analyticsEvent);
        void SendMinorEvent(LavaAnalyticsEvent analyticsEvent);
    }
}
