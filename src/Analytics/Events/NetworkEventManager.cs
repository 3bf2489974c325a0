using Fennelia.Analytics;
using System;
using Zenject;
using Fennelia.Networking;

namespace Analytics.Events
{
    /// <summary>
    /// This event is fired when a game ends to measure network speed.
    /// </summary>
    [LavaAnalyticsComment("This event is fired when a game ends to measure network speed.")]
    [System.Serializable]
    public class NetworkAverageEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// The key is the event name the backend receives, and changing it splits the data into a
        /// new event stream.
        /// </summary>
        public override string key => "network_average";

        /// <summary>
        /// The average speed of all messages received
        /// </summary>
        [LavaAnalyticsInfo(21)]
        [LavaAnalyticsComment("The average speed of all messages received")]
        public int average_milliseconds;

        /// <summary>
        /// The speed of the slowest message received.
        /// </summary>
        [LavaAnalyticsInfo(220)]
        [LavaAnalyticsComment("The speed of the slowest message received.")]
        public int maximum_milliseconds;

        /// <summary>
        /// The speed of the quickest message received.
        /// </summary>
        [LavaAnalyticsInfo(2)]
        [LavaAnalyticsComment("The speed of the quickest message received.")]
        public int minimum_milliseconds;

        /// <summary>
        /// The total amount of KB sent by this client.
        /// </summary>
        [LavaAnalyticsInfo(2)]
        [LavaAnalyticsComment("The total amount of KB sent by this client.")]
        public int total_sent_kb;
    }

    /// <summary>
    /// Sends one network summary when a game ends, using the figures the client's command channel
    /// has gathered over the session.
    /// </summary>
    public class NetworkEventManager : INetworkEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;

        public NetworkEventManager(ILavaAnalytics lavaAnalytics)
        {
            this._lavaAnalytics = lavaAnalytics;
        }

        public void GameEnded(IGame game)
        {
            // The host skips the report, so only joining clients send round-trip figures and their
            // uploaded kilobytes.
            if (game.isHosting) { return; }
            this._lavaAnalytics.SendSignificantEvent(new NetworkAverageEvent
            {
                average_milliseconds = game.client.Commands.AverageRoundTripTime,
                maximum_milliseconds = game.client.Commands.MaximumRoundTripTime,
                minimum_milliseconds = game.client.Commands.MinimumRoundTripTime,
                total_sent_kb = game.client.Commands.TotalSentKiloBytes
            });
        }
    }
}
