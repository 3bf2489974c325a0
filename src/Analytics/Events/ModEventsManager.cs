using Fennelia.Analytics;
using System;
using Zenject;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.GameConfig;

namespace Analytics.Events
{
    /// <summary>
    /// This event is fired when the map of the week is either installed or played
    /// </summary>
    [LavaAnalyticsComment("This event is fired when the map of the week is either installed or played")]
    [System.Serializable]
    public class MapOfTheWeekEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// The key is the event name the backend receives, and changing it splits the data into a
        /// new event stream.
        /// </summary>
        public override string key => "map_of_the_week";

        /// <summary>
        /// The map the current game is being played on
        /// </summary>
        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;

        /// <summary>
        /// The action of this event
        /// </summary>
        [LavaAnalyticsInfo("Install", "Play")]
        [LavaAnalyticsComment("The action of this event")]
        public string action;
    }

    /// <summary>
    /// Reports installs and plays of the map of the week. Map and action are passed through as
    /// given, with no check against the listed sample values.
    /// </summary>
    public class ModEventsManager : IModEvents
    {
        private readonly ILavaAnalytics _analytics;
        public ModEventsManager(ILavaAnalytics analytics)
        {
            this._analytics = analytics;
        }
        public void MapOfTheWeek(string map, string action)
        {
            MapOfTheWeekEvent modEvent = new MapOfTheWeekEvent
            {
                map = map,
                action = action
            };
            // This is sent as a vital event, a higher tier than the significant and minor events
            // used elsewhere in these managers.
            _analytics.SendVitalEvent(modEvent);
        }
    }
}
