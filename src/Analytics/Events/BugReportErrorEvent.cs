/*
 * Declares the payload that ApplicationEventManager.BugReportError sends when filing a bug report
 * fails. It carries the caller's error text unchanged plus the same client experience, vendor and
 * platform tags as the bug-reported event, and its key names it bug_report_error.
 */
using Fennelia.Analytics;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when the user tries to reports a bug but gets an error.")]
    public class BugReportErrorEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Holds whatever string the caller passed, sent as-is.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { "Some error message" })]
        [LavaAnalyticsComment("The error message received from the server")]
        public string error_message;

        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
        
        [LavaAnalyticsInfo(new object[] { "Steam, Epic, Gog" })]
        [LavaAnalyticsComment("The name of the current social platform")]
        public string social_platform_name;

        [LavaAnalyticsInfo(new object[] { "Windows, MacOS, Steam Deck" })]
        [LavaAnalyticsComment("The name of the current platform")]
        public string platform_name;

        public override string key => "bug_report_error";
    }
}
