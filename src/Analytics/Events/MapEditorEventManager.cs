using Fennelia.Analytics;
using SongsOfConquest;
using SongsOfConquest.Common.Map;
using Zenject;
using System.Linq;
namespace Analytics.Events
{
    /// <summary>
    /// This event is fired when a map in the map editor is saved
    /// </summary>
    [LavaAnalyticsComment("This event is fired when a map in the map editor is saved")]
    [System.Serializable]
    public class MapEditorMapSavedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// The key is the event name the analytics backend receives, so renaming it starts a
        /// separate event stream and does not continue this one.
        /// </summary>
        public override string key => "map_editor_map_saved";

        /// <summary>
        /// The number of players on this map
        /// </summary>
        [LavaAnalyticsInfo(4)]
        [LavaAnalyticsComment("The number of players on this map")]
        public int count_players;

        /// <summary>
        /// Filled from MapSize.ToString(), so the values sent are the enum member names, and
        /// renaming a member changes the reported value.
        /// </summary>
        [LavaAnalyticsInfo(typeof(MapSize))]
        [LavaAnalyticsComment("The size of the map")]
        public string map_size;

        /// <summary>
        /// The number of area triggers present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of area triggers present on this map")]
        public int count_areaTriggers;

        /// <summary>
        /// The number of auto triggers present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of auto triggers present on this map")]
        public int count_autoTriggers;

        /// <summary>
        /// The number of landscaper present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of landscapers present on this map")]
        public int count_landscapers;

        /// <summary>
        /// The number of atmosphere nodes present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of atmosphere nodes present on this map")]
        public int count_atmospheres;

        /// <summary>
        /// The number of towns present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of towns present on this map")]
        public int count_towns;

        /// <summary>
        /// The number of large settlements present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of large settlements present on this map")]
        public int count_largeSettlements;

        /// <summary>
        /// The number of small settlements present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of small settlements present on this map")]
        public int count_smallSettlements;

        /// <summary>
        /// The number of color tints present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of color tints present on this map")]
        public int count_colorTints;

        /// <summary>
        /// The number of beacons present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of beacons present on this map")]
        public int count_beacons;

        /// <summary>
        /// The number of stop signs present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of stop signs present on this map")]
        public int count_stopSigns;

        /// <summary>
        /// The number of story actors present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of story actors present on this map")]
        public int count_storyActors;

        /// <summary>
        /// The number of magic gate barriers present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of magic gate barriers present on this map")]
        public int count_magicGateBarriers;

        /// <summary>
        /// The number of magic gate keys present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of magic gate keys present on this map")]
        public int count_magicGateKeys;

        /// <summary>
        /// The number of AI sensors present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of AI sensors present on this map")]
        public int count_aiSensors;

        /// <summary>
        /// The number of transport portals present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of transport portals present on this map")]
        public int count_transportPortals;

        /// <summary>
        /// The number of teleport nodes present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of teleport nodes present on this map")]
        public int count_teleportNodes;

        /// <summary>
        /// The number of vision nodes present on this map
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("The number of vision nodes present on this map")]
        public int count_visionNodes;

        /// <summary>
        /// True if this map uses a custom game config
        /// </summary>
        [LavaAnalyticsInfo(123)]
        [LavaAnalyticsComment("True if this map uses a custom game config")]
        public bool uses_gameConfig;
    }

    /// <summary>
    /// Sends map editor events. Starting the editor and creating a new map go out as significant
    /// events, and so does the per-save content summary.
    /// </summary>
    public class MapEditorEventManager : IMapEditorEventManager
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;

        public MapEditorEventManager(ILavaAnalytics lavaAnalytics, AnalyticsUtilities utilities)
        {
            this._lavaAnalytics = lavaAnalytics;
            this._utilities = utilities;
        }

        public void MapEditorStarted()
        {
            _lavaAnalytics.SendSignificantEvent(new MapEditorStartedEvent { client_experience = _utilities.CurrentClientExperience.ToString() });
        }

        /// <summary>
        /// An empty map records only its size. A random map records only its layout name, so
        /// map_size is left unset on that path.
        /// </summary>
        public void NewEmptyMapCreated(MapSize size)
        {
            _lavaAnalytics.SendSignificantEvent(new MapEditorNewMapCreatedEvent { map_generator_type = "Empty", map_size = size.ToString() });
        }
        public void NewRandomMapCreated(string layoutName)
        {
            _lavaAnalytics.SendSignificantEvent(new MapEditorNewMapCreatedEvent { map_generator_type = "Random", random_map_layout_name = layoutName });
        }

        /// <summary>
        /// Buckets a map dimension into a size class using inclusive upper bounds. For example, 45
        /// is Small, 46 is Medium, 65 is Medium, 66 is Large, 125 is Large, 155 is Extra_Large and
        /// 156 is Huge. Zero and negative values fall into Small.
        /// </summary>
        public static MapSize ConvertNumberToMapSize(int number)
        {
            MapSize size;
            if (number <= 45)
            {
                size = MapSize.Small;
            }
            else if (number <= 65)
            {
                size = MapSize.Medium;
            }
            else if (number <= 125)
            {
                size = MapSize.Large;
            }
            else if (number <= 155)
            {
                size = MapSize.Extra_Large;
            }
            else
            {
                size = MapSize.Huge;
            }
            return size;
        }

        /// <summary>
        /// Builds one summary per save from the saved map's metadata and entity list.
        /// </summary>
        public void MapSaved(MapFormat map)
        {
            // Counts the map entities whose Id matches any of the given types. The enum values are
            // cast to ushort because entity Ids are compared as ushort. Each call walks the whole
            // entity list again, so one save scans it once per counted field.
            int CountEntities(AdventureMapEntities[] types)
            {
                var typesAsId = types.Select(x => (ushort)x).ToArray();
                return map.Contents.MapEntities.Count(x => typesAsId.Contains(x.Id));
            }

            this._lavaAnalytics.SendSignificantEvent(new MapEditorMapSavedEvent
            {
                count_players = map.Metadata.GetHumanPlayerCount(),
                map_size = MapEditorEventManager.ConvertNumberToMapSize(map.Metadata.Size.x).ToString(),


                count_areaTriggers = CountEntities(new[] { AdventureMapEntities.AREA_TRIGGER }),
                count_autoTriggers = CountEntities(new[] { AdventureMapEntities.AUTO_TRIGGER }),
                count_landscapers = CountEntities(new[] { AdventureMapEntities.LANDSCAPER }),
                count_atmospheres = CountEntities(new[] { AdventureMapEntities.ATMOSPHERE }),

                count_towns = CountEntities(new[] { AdventureMapEntities.TOWN_RALLY }),
                count_largeSettlements = CountEntities(new[] { AdventureMapEntities.LARGE_SETTLEMENT }),
                count_smallSettlements = CountEntities(new[] { AdventureMapEntities.SMALL_SETTLEMENT }),

                count_colorTints = CountEntities(new[] { AdventureMapEntities.COLOR_TINT }),
                count_beacons = CountEntities(new[] { AdventureMapEntities.OBJECTIVE_BEACON }),
                count_stopSigns = CountEntities(new[] { AdventureMapEntities.STOP_SIGN }),

                count_storyActors = CountEntities(new[] { AdventureMapEntities.STORY_ACTOR }),

                count_magicGateBarriers = CountEntities(new[]
                {
                    AdventureMapEntities.MAGIC_GATE_ACTOR,
                    AdventureMapEntities.MAGIC_GATE_ZONE,
                    AdventureMapEntities.MAGIC_GATE_LINK,
                    AdventureMapEntities.MAGIC_GATE_LINK_PATHFIND_BLOCKER,
                    AdventureMapEntities.MAGIC_GATE_TELEPORT_NODE
                }),

                count_magicGateKeys = CountEntities(new[]
                {
                    AdventureMapEntities.MAGIC_GATE_FOLLOW_MARKER,
                    AdventureMapEntities.MAGIC_GATE_KEY_FOUND,
                    AdventureMapEntities.MAGIC_GATE_KEY_SPAWN,
                    AdventureMapEntities.MAGIC_GATE_LINK_ACTIVATER,
                    AdventureMapEntities.MAGIC_GATE_NO_ENTRY
                }),

                count_aiSensors = CountEntities(new[] { AdventureMapEntities.AI_SENSOR }),
                count_transportPortals = CountEntities(new[] { AdventureMapEntities.TRANSPORT_PORTAL }),
                count_teleportNodes = CountEntities(new[] { AdventureMapEntities.TELEPORT_NODE }),
                count_visionNodes = CountEntities(new[] { AdventureMapEntities.VISION_NODE, AdventureMapEntities.DUAL_SIDED_VISION_NODE }),
                uses_gameConfig = !string.IsNullOrEmpty(map.Metadata.GameConfig)
            });
        }
    }
}
