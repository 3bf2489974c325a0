/*
 * Sends one application_start analytics event describing the build branch, languages and hardware.
 * ApplicationAnalyticsManager is ticked every frame and returns early until analytics has started
 * and the social manager is logged in. On the first tick where both hold, it fills the event from
 * Unity's Application, SystemInfo and Screen and from the localization and social services, then
 * submits it. It also sets a flag so that every later tick does nothing.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using SongsOfConquest.Common.Localization;
using Fennelia.SocialPlatforms;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Analytics
{
    /// <summary>
    /// This event is fired once as soon as the game is launched
    /// </summary>
    [Serializable]
    [AnalyticsComment("This event is fired once as soon as the game is launched")]
    public class ApplicationStartEvent : AnalyticsEvent
    {
        public override string key { get { return "application_start"; } }
        
        [AnalyticsCommentAttribute("The branch the game is currently running from")]
        [AnalyticsInfo("Develop, StandAlone, Editor")] public string branch_name;
        
        [AnalyticsCommentAttribute("The language as reported by the OS")]
        [AnalyticsInfo("en")] public string os_language;
        
        [AnalyticsInfo("en")]
        [AnalyticsCommentAttribute("The language set in the game settings")]  public string game_language;
        
        [AnalyticsInfo(true)]
        [AnalyticsCommentAttribute("True if Unity's built in copy protection have deemed this copy of the game as being genuine")]  public bool genuine;

        [AnalyticsInfo("AMD Radeon Pro Vega 48")]
        [AnalyticsCommentAttribute("The graphic cards name")]  public string gpu;
        /// <summary>
        /// Converted from SystemInfo megabytes by dividing by 1000 and rounding, so 8192 MB reports
        /// as 8.
        /// </summary>
        [AnalyticsInfo(8)] 
        [AnalyticsCommentAttribute("The graphic cards memory in gigabytes")]  public int gpu_memory_gb;

        [AnalyticsInfo("Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz")]
        [AnalyticsCommentAttribute("The cpu's name (and often frequency)")]  public string cpu;
        
        /// <summary>
        /// Kept as a string with two decimals, for example 3600 MHz becomes "3.60"; the decimal
        /// separator follows the current culture.
        /// </summary>
        [AnalyticsCommentAttribute("The frequency of the cpu in GHz")]
        [AnalyticsInfo("3.60")]  public string cpu_frequency_ghz;
        
        [AnalyticsCommentAttribute("The number of logical processor present in the system")]
        [AnalyticsInfo(16)] public int cpu_count;
        
        /// <summary>
        /// Uses decimal gigabytes, so 32768 MB reports as 33, which matches the example value.
        /// </summary>
        [AnalyticsCommentAttribute("The systems total memory in gigabytes")]
        [AnalyticsInfo(33)] public int system_memory_gb;

        [AnalyticsCommentAttribute("The resolution of the screen running the game")]
        [AnalyticsInfo("5120x2880")] public string screen_res;

        [AnalyticsCommentAttribute("The update frequency in hertz of the screen running the game")]
        [AnalyticsInfo(60)] public int screen_hz;
    }

    /// <summary>
    /// This class does not conform to the standard event pattern of a regular event.
    ///
    /// The goal is to fire an event as soon as analytics have started up, but only after the social manager has
    /// logged in.
    /// </summary>
    public class ApplicationAnalyticsManager : ITickable
    {
        private readonly IAnalytics _analytics;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISocialManager _socialManager;
        
        /// <summary>
        /// Once this is set, Tick returns immediately for the rest of the manager's lifetime.
        /// </summary>
        private bool _hasSentEvent;

        public ApplicationAnalyticsManager(IAnalytics analytics, ILocalizationHandler localizationHandler, ISocialManager socialManager)
        {
            _analytics = analytics;
            _localizationHandler = localizationHandler;
            _socialManager = socialManager;
        }

        /// <summary>
        /// Polled every frame, the guards are checked in order, so the event goes out on the first
        /// tick where analytics is started and the user is logged in.
        /// </summary>
        public void Tick()
        {
            if (_hasSentEvent)
            {
                return;
            }

            // DummyAnalytics always reports false here, so no start event is ever sent when it is
            // the installed implementation.
            if (!_analytics.isStarted)
            {
                return;
            }
            
            //! Check whether the social manager has booted and finished
            if (!_socialManager.IsLoggedIn)
            {
                return;
            }

            SendStartEvent();
            // SubmitEvent's return value is ignored, so the event is not sent again even if
            // submission returns false.
            _hasSentEvent = true;
        }

        private void SendStartEvent()
        {
            // InstalledUICulture gives the operating system's UI language; the in-game language
            // comes from the localization handler instead.
            var culture = System.Globalization.CultureInfo.InstalledUICulture;
            
            var e = new ApplicationStartEvent
            {
                branch_name = _socialManager.CurrentBetaName,
                os_language = culture.TwoLetterISOLanguageName,
                game_language = _localizationHandler.CurrentLanguage.LanguageCode,

                genuine = Application.genuine,
                
                gpu = SystemInfo.graphicsDeviceName,
                gpu_memory_gb = MegaToGigaByte(SystemInfo.graphicsMemorySize),
                
                cpu = SystemInfo.processorType,
                cpu_frequency_ghz = MegaToGigaHertz(SystemInfo.processorFrequency),
                cpu_count = SystemInfo.processorCount,

                system_memory_gb = MegaToGigaByte(SystemInfo.systemMemorySize),

                screen_res = $"{Screen.currentResolution.width}x{Screen.currentResolution.height}",
                screen_hz = Screen.currentResolution.refreshRate
            };

            _analytics.SubmitEvent(e);
        }
        
        private static int MegaToGigaByte(int megabyte)
        {
            // Divides by 1000 rather than 1024 and rounds to the nearest integer: 8192 becomes
            // 8.192, which rounds to 8, and 1400 rounds to 1.
            return Mathf.RoundToInt(megabyte / 1000f);
        }

        private static string MegaToGigaHertz(int hertz)
        {
            // The argument is SystemInfo.processorFrequency in MHz, so dividing by 1000 gives GHz,
            // formatted with two decimals: 3600 becomes "3.60".
            return (hertz / 1000f).ToString("F2");
        }
    }
}
