/*
 * Reports application-level analytics: one start-up event sent once the analytics service is
 * ready, and a vital event each time a bug report is filed or fails to file. The constructor
 * stores its four dependencies and then launches the start-up report. That report polls the
 * analytics service every 50 ms until it says it is initialized, and only then builds and sends
 * the event. All three events carry the same tags: the current client experience, the vendor and
 * the platform, each turned into a string with ToString.
 */
using System.Threading.Tasks;
using Analytics.Events;
using Fennelia.Analytics;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.SocialPlatforms;

namespace Analytics.Events
{
    public class ApplicationEventManager : IApplicationEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities    _utilities;
        private readonly IClientSettings       _clientSettings;
        private readonly PlatformInformation   _platformInformation;

        private bool _isStarted;

        public ApplicationEventManager(ILavaAnalytics lavaAnalytics,
                                           AnalyticsUtilities    utilities,
                                           IClientSettings       clientSettings,
                                           PlatformInformation   platformInformation)
        {
            _lavaAnalytics       = lavaAnalytics;
            _utilities           = utilities;
            _clientSettings      = clientSettings;
            _platformInformation = platformInformation;

            // Starts the start-up report without awaiting its task, so construction finishes at
            // once while the polling continues asynchronously. The field assignments above have to
            // come first, because the report reads the utilities, settings and platform fields
            // when it resumes.
            ApplicationStarted();
        }

        private async Task ApplicationStarted()
        {
            // Waits by polling rather than by a signal. With a 50 ms delay, a service that takes
            // one second to initialize is checked about twenty times before the event goes out. If
            // it never initializes, the loop never ends and no start event is sent.
            while (!_lavaAnalytics.IsInitialized())
            {
                await Task.Delay(50); //difficult-lint-ignore
            }
            
            // Settings and platform values are read at send time rather than in the constructor,
            // so anything changed during the wait is what gets reported. Both UI flags come from
            // one setting: Normal gives false/false, TooLarge gives true/true, and any other size
            // gives large_ui true but large_font false.
            _lavaAnalytics.SendSignificantEvent(new ApplicationStartedEvent
                                                {
                                                    genuine                 = UnityEngine.Application.genuine,
                                                    genuine_check_available = UnityEngine.Application.genuineCheckAvailable,
                                                    client_experience       = _utilities.CurrentClientExperience.ToString(),
                                                    social_platform_name    = _platformInformation.StandaloneVendor.ToString(),
                                                    platform_name           = _platformInformation.Platform.ToString(),
                                                    fullscreen              = _clientSettings.Fullscreen,
                                                    large_ui                = _clientSettings.UISize != UISize.Normal,
                                                    large_font              = _clientSettings.UISize == UISize.TooLarge
                                                });
        }

        /// <summary>
        /// Reports whether the bug report was automatic, along with the same experience, vendor and
        /// platform tags as the start-up event.
        /// </summary>
        public void BugReported(bool wasAutoReport)
        {
            _lavaAnalytics.SendVitalEvent(new BugReportedEvent
                                          {
                                              was_auto_report      = wasAutoReport,
                                              client_experience    = _utilities.CurrentClientExperience.ToString(),
                                              social_platform_name = _platformInformation.StandaloneVendor.ToString(),
                                              platform_name        = _platformInformation.Platform.ToString()
                                          });
        }

        /// <summary>
        /// Sends the caller's error text into the event unchanged.
        /// </summary>
        public void BugReportError(string errorMessage)
        {
            _lavaAnalytics.SendVitalEvent(new BugReportErrorEvent
                                          {
                                              error_message        = errorMessage,
                                              client_experience    = _utilities.CurrentClientExperience.ToString(),
                                              social_platform_name = _platformInformation.StandaloneVendor.ToString(),
                                              platform_name        = _platformInformation.Platform.ToString()
                                          });
        }
    }
}
