/*
 * Defines the event sent when the map editor creates a new map, recording its size, the generator
 * used and the random layout name.
 */
namespace Analytics.Events
{
    using System;
    using Fennelia.Analytics;
    using SongsOfConquest.Common.Map;

    [Serializable]
    [LavaAnalyticsComment("This event is fired when a new map is created")]
    public class MapEditorNewMapCreatedEvent : LavaAnalyticsEvent
    {
        public override string key => "map_editor_new_map";

        [LavaAnalyticsComment("The size of the map"), LavaAnalyticsInfo(typeof(MapSize))]
        public string map_size;

        [LavaAnalyticsComment("The name of the generator used for creating the new map"),
         LavaAnalyticsInfo("Empty", "Random")]
        public string map_generator_type;

        /// <summary>
        /// The sample implies a layout name, presumably only meaningful with the Random generator.
        /// </summary>
        [LavaAnalyticsComment("The name of the random map generator layout used"), LavaAnalyticsInfo("2Player")]
        public string random_map_layout_name;
    }
}
