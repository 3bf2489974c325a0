/*
 * Serializes analytics events to JSON and submits them through an IAnalytics instance, gated per
 * importance level. One random sample in [0, 1) is drawn per instance; the three Send methods
 * differ only in which share they compare it to. An event goes out only when custom events are
 * enabled and the sample is below that share, so while the shares stay unchanged each importance
 * level is either sent every time or never in that session.
 */
using System;
using Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fennelia.Analytics
{
    /// <summary>
    /// Submits each event's fields as JSON to the telemetry service, sampled once per session.
    /// </summary>
    public class LavaAnalytics : ILavaAnalytics
    {
        /// <summary>
        /// Reference loops in an event's object graph are skipped instead of making serialization
        /// throw.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        });

        private readonly IAnalytics _analytics;
        private readonly double _sessionSample;

        public bool CanSendCustomEvents { get; set; } = true;
        public float AllowedVitalPercentage { get; set; } = 1f;
        public float AllowedSignificantPercentage { get; set; } = 1f;
        public float AllowedMinorPercentage { get; set; } = 1f;

        public LavaAnalytics(IAnalytics analytics)
        {
            _analytics = analytics;
            // Drawn once, so sampling is decided per session rather than per event.
            _sessionSample = new Random().NextDouble();
        }

        public bool IsInitialized()
        {
            return _analytics != null && _analytics.isStarted;
        }

        public void SendVitalEvent(LavaAnalyticsEvent analyticsEvent)
        {
            Send(analyticsEvent, AllowedVitalPercentage);
        }

        public void SendSignificantEvent(LavaAnalyticsEvent analyticsEvent)
        {
            Send(analyticsEvent, AllowedSignificantPercentage);
        }

        public void SendMinorEvent(LavaAnalyticsEvent analyticsEvent)
        {
            Send(analyticsEvent, AllowedMinorPercentage);
        }

        /// <summary>The event's fields as a JSON object; the key is sent separately.</summary>
        public static string Serialize(LavaAnalyticsEvent analyticsEvent)
        {
            var json = JObject.FromObject(analyticsEvent, Serializer);
            // The abstract key property is serialized like the other public members; it is removed
            // here because Send passes it as its own argument.
            json.Remove(nameof(LavaAnalyticsEvent.key));
            return json.ToString(Formatting.None);
        }

        private void Send(LavaAnalyticsEvent analyticsEvent, float allowedShare)
        {
            // Example: sample 0.3 sends with share 1 but not with share 0.25. Share 0 never sends;
            // share 1 always does, since NextDouble stays below 1.
            if (analyticsEvent == null || !CanSendCustomEvents || _sessionSample >= allowedShare)
            {
                return;
            }

            // With no analytics instance the event is dropped without error.
            _analytics?.SubmitEvent(analyticsEvent.key, Serialize(analyticsEvent));
        }
    }
}
