/*
 * Declares the payload of the start-up analytics event, which ApplicationEventManager fills in and
 * sends once the analytics service is initialized. Each public field becomes a property of the
 * event. The LavaAnalyticsInfo attributes list example or permitted values, and the
 * LavaAnalyticsComment attributes describe the field. The booleans come from Unity's genuineness
 * checks and from client settings, while the strings hold enum names produced by ToString.
 */
using Fennelia.Analytics;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when the application is started.")]
    public class ApplicationStartedEvent : LavaAnalyticsEvent
    {
        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("Is this a genuine copy of the game? (according to UnityEngine.Application.genuine")]
        public bool genuine;

        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("True if application integrity can be confirmed")]
        public bool genuine_check_available;

        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;

        [LavaAnalyticsInfo(new object[] { "Steam, Epic, Gog" })]
        [LavaAnalyticsComment("The name of the current social platform")]
        public string social_platform_name;

        [LavaAnalyticsInfo(new object[] { "Windows, MacOS, Steam Deck" })]
        [LavaAnalyticsComment("The name of the current platform")]
        public string platform_name;
        
        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("True the application runs in fullscreen mode")]
        public bool fullscreen;

        /// <summary>
        /// Set for any UI size other than Normal, so it is also true whenever large_font is true.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("True if the application is running in a large UI mode")]
        public bool large_ui;
        
        /// <summary>
        /// Set only when the UI size is TooLarge.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("True if the application is running in a large font mode")]
        public bool large_font;

        /// <summary>
        /// The name under which the event is sent; changing this string changes the event name seen
        /// in the collected data.
        /// </summary>
        public override string key => "application_started";
    }
}
