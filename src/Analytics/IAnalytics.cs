/*
 * Analytics service contract: start is reported by callback and flag, states and events are sent
 * as key plus JSON or as a typed object with a bool result, and reported identifiers are exposed.
 */
namespace Analytics
{
    using System;

    public interface IAnalytics
    {
        Action OnAnalyticsStarted { get; set; }
        bool isStarted { get; }
        bool enableLogs { get; set; }
        bool SetState(string stateKey, string json);
        bool SetState(AnalyticsState obj);
        bool SubmitEvent(string eventKey, string json);
        bool SubmitEvent(AnalyticsEvent obj);
        
        string GetReportedId();
        string GetReportedPlatform();
        string GetReportedBuildId();
    }
}
