/*
 * Starts the whole program from its found assets, advances it by Host.Program frames, and reads
 * the events that reached the Telemetry object inside the project container's TelemetryAnalytics
 * through its private fields. Each test waits for application_started, checks that event list
 * after each call, and stops the program.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Analytics;
using Analytics.Events;
using DSOnline.CSharpIntegration;
using Fennelia.Analytics;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class AnalyticsTests
    {
        /// <summary>The events the telemetry stand-in behind the project's analytics received.</summary>
        private static IReadOnlyList<KeyValuePair<string, string>> Submitted(Dictionary<string, SceneContext> contexts)
        {
            var analytics = contexts["Project"].Container.Resolve<TelemetryAnalytics>();
            // Both lookups go by private field names, so renaming either field makes GetField
            // return null and this line throw.
            var telemetry = (Telemetry)typeof(TelemetryAnalytics).GetField("_telemetryInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(analytics);
            // This is the live list, not a copy, so each later call sees the events added since.
            return (List<KeyValuePair<string, string>>)typeof(Telemetry).GetField("_events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(telemetry);
        }

        /// <summary>
        /// The application event manager sends the start once analytics reports itself started,
        /// polling on a worker thread; this waits until it has.
        /// </summary>
        private static void WaitForStart(Dictionary<string, SceneContext> contexts)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // After ten seconds this returns without error; the first test's assertion then fails,
            // while the second test takes its count anyway.
            while (!Submitted(contexts).Any(e => e.Key == "application_started") && watch.Elapsed < System.TimeSpan.FromSeconds(10))
            {
                Host.Program.Frame(contexts);
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void GameEventsReachTheTelemetry()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());

            // The application event manager reports the start once the project scene has started.
            WaitForStart(contexts);
            Assert.Contains(Submitted(contexts), e => e.Key == "application_started");
            // No frame runs before the read below, so the event has to be submitted during this
            // call.
            contexts["Project"].Container.Resolve<IModEvents>().MapOfTheWeek("Ruckus", "played");
            var sent = Submitted(contexts).Last();
            Assert.Equal("map_of_the_week", sent.Key);
            Assert.Equal("{\"map\":\"Ruckus\",\"action\":\"played\"}", sent.Value);
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void DisabledOrSampledOutEventsAreNotSent()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var lava = contexts["Project"].Container.Resolve<ILavaAnalytics>();
            var events = contexts["Project"].Container.Resolve<IModEvents>();
            WaitForStart(contexts);
            int before = Submitted(contexts).Count;

            // A sampling share of 0, then custom events switched off: each must block the call.
            lava.AllowedVitalPercentage = 0f;
            events.MapOfTheWeek("Ruckus", "installed");
            lava.AllowedVitalPercentage = 1f;
            lava.CanSendCustomEvents = false;
            events.MapOfTheWeek("Ruckus", "installed");
            Assert.Equal(before, Submitted(contexts).Count);

            lava.CanSendCustomEvents = true;
            events.MapOfTheWeek("Ruckus", "installed");
            // With both allowed again, exactly one event is added: a count n before gives n + 1.
            Assert.Equal(before + 1, Submitted(contexts).Count);
            Host.Program.Stop(contexts);
        }
    }
}
