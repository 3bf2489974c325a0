/*
 * Defines the analytics payloads for disconnects and reconnects, and the manager that sends them.
 * On a disconnect, the manager first sends one vital DisconnectEvent with turn and minute counts
 * read from the client's adventure facade. It then sends significant events for the error strings
 * and the activity strings, each group capped by game config. Last, it tells INetworkEvents that
 * the game has ended. A reconnect sends a single vital ReconnectEvent that carries its source.
 */
using Fennelia.Analytics;
using Fennelia.GameConfig;
using Fennelia.Networking;
using UnityEngine;

namespace Analytics.Events
{
    /// <summary>
    /// The vital summary sent first. Its turn_count and minutes_passed use the same formulas as the
    /// campaign end event.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired when a game is disconnected.")]
    public class DisconnectEvent : LavaAnalyticsEvent
    {
        public override string key { get { return "disconnect"; } }

        [LavaAnalyticsComment("Why did the game disconnect?"), LavaAnalyticsInfo("ExceptionOnConnect", "ServerAddressInvalid", "ServerTimeout", "ClientTimeout", "DisconnectByServerReasonUnknown", "MaxCcuReached", "DisconnectByOperationLimit")]
        public string disconnect_reason;
        [LavaAnalyticsComment("Any message associated with the disconnect?"), LavaAnalyticsInfo("Buffer full...")]
        public string disconnect_debug_message;

        [LavaAnalyticsComment("The number of minutes it took for this disconnect?"), LavaAnalyticsInfo(30)]
        public int minutes_passed;

        [LavaAnalyticsComment("How many turns did it take before this disconnect?"), LavaAnalyticsInfo(32)]
        public int turn_count;
    }

    /// <summary>
    /// One instance is sent per error string, so a single disconnect can follow its DisconnectEvent
    /// with several of these.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired when a game is disconnected and contains an error message")]
    public class DisconnectErrorEvent : LavaAnalyticsEvent
    {
        public override string key { get { return "disconnect_error"; } }

        [LavaAnalyticsInfo("A network error that occured before a disconnect")]
        public string disconnect_error;
    }

    /// <summary>
    /// One instance is sent per activity string, under a cap separate from the one on errors.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired when a game is disconnected and contains the most recent network activity")]
    public class DisconnectActivityEvent : LavaAnalyticsEvent
    {
        public override string key { get { return "disconnect_activity"; } }

        [LavaAnalyticsInfo("A network activity that occured before a disconnect")]
        public string disconnect_activity;
    }

    [System.Serializable, LavaAnalyticsComment("This event is fired when a game is reconnected.")]
    public class ReconnectEvent : LavaAnalyticsEvent
    {
        public override string key { get { return "reconnect"; } }

        [LavaAnalyticsComment("The source of the reconnect"), LavaAnalyticsInfo("Auto")]
        public string reconnect_source;
    }

    public class DisconnectEventManager : IDisconnectEvent
    {
        // Dependencies
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly IGameConfig _gameConfig;
        private readonly INetworkEvents _networkEvents;
        // Constructor
        public DisconnectEventManager(ILavaAnalytics lavaAnalytics, IGameConfig gameConfig, INetworkEvents networkEvents)
        {
            _lavaAnalytics = lavaAnalytics;
            _gameConfig = gameConfig;
            _networkEvents = networkEvents;
        }

        /// <inheritdoc/>
        public void Disconnected(IGame game, string reason, string debugMessage, string[] errors, string[] activity)
        {
            // The facade is resolved from the client's context on each call, and both the turn and
            // minute values below are read from it.
            var adventureFacade = game.client.Context.GetInstance<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            var minutes = adventureFacade.SecondsPassed / 60;

            var disconnectEvent = new DisconnectEvent()
            {
                disconnect_reason = reason,
                disconnect_debug_message = debugMessage,

                turn_count = adventureFacade.Teams.CurrentRound + 1,
                minutes_passed = minutes
            };
            _lavaAnalytics.SendVitalEvent(disconnectEvent);

            // A null or empty array sends nothing. The cap is the config value
            // "analytics.disconnect.maxErrors", defaulting to 10. For example, 25 errors with no
            // configured value send the first 10, in array order.
            if (errors != null && errors.Length > 0)
            {
                int maxErrors = Mathf.Min(errors.Length, _gameConfig.GetValue<int>("analytics.disconnect.maxErrors", 10));
                for (var i = 0; i < maxErrors; ++i)
                {
                    var disconnectErrorEvent = new DisconnectErrorEvent()
                    {
                        disconnect_error = errors[i],
                    };
                    _lavaAnalytics.SendSignificantEvent(disconnectErrorEvent);
                }
            }
            if (activity != null && activity.Length > 0)
            {
                var maxActivity = _gameConfig.GetValue<int>("analytics.disconnect.maxActivity", 10);
                // For a non-negative cap, Clamp with a lower bound of 0 acts like Min: 4 entries
                // with a cap of 10 send all 4, and a cap of 0 sends none.
                var iters = Mathf.Clamp(activity.Length, 0, maxActivity);
                for (var i = 0; i < iters; ++i)
                {
                    var activityEvent = new DisconnectActivityEvent()
                    {
                        disconnect_activity = activity[i]
                    };
                    _lavaAnalytics.SendSignificantEvent(activityEvent);
                }
            }

            // Runs after the summary and any error or activity events, whether or not either array
            // had entries.
            _networkEvents.GameEnded(game);
        }

        /// <inheritdoc/>
        public void Reconnected(string source)
        {
            // Needs no game or facade; only the source string is sent.
            var reconnectEvent = new ReconnectEvent()
            {
                reconnect_source = source
            };
            _lavaAnalytics.SendVitalEvent(reconnectEvent);
        }
    }
}
