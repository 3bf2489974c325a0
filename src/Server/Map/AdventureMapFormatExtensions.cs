/*
 * Reads the troop spawn points of an adventure map from its serialized format. For each matching
 * entity, the blueprint's claimable and commander spawn point components create default
 * overridable data. The entity's stored overrides are then filled into that data, and the result
 * becomes an entry with the starting team id, map position and commander.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Map
{
    public static class AdventureMapFormatExtensions
    {
        public struct AdventureSpawnPointEntry
        {
            public ushort id;
            public int teamId;
            public Unity.Mathematics.int2 point;
            public CommanderReference commander;
        }

        public static AdventureSpawnPointEntry[] GetAdventureSpawnPoints(this MapFormat mapFormat, IObjectSerializer objectSerializer, IMapEntityManifestRetriever manifestRetriever)
        {
            // One blueprint serves every spawn point; only the override data differs from one
            // entity to the next.
            var blueprint = manifestRetriever.GetAdventureBlueprint(AdventureMapEntities.AdventureTroopSpawnPointComponent);

            return mapFormat.GetEntitiesOfType((ushort)AdventureMapEntities.AdventureTroopSpawnPointComponent)
                .Select(entityFormat =>
                {
                    var claimableData = GetOverrideableData<ClaimableComponent, ClaimableComponentOverridableData>(blueprint, entityFormat, objectSerializer);
                    var commanderData = GetOverrideableData<CommanderSpawnpointComponent, CommanderSpawnpointComponentOverridableData>(blueprint, entityFormat, objectSerializer);

                    return new AdventureSpawnPointEntry()
                    {
                        id = entityFormat.Id,
                        teamId = claimableData.StartingTeam.GetTeamId(),
                        point = new Unity.Mathematics.int2((int)entityFormat.X, (int)entityFormat.Y),
                        commander = commanderData.Commander
                    };
                })
                .ToArray();
        }

        /// <summary>
        /// Creates the component's default overridable data and lets the entity's stored values
        /// overwrite it. The as cast yields null when the blueprint creates a different data type.
        /// </summary>
        private static TOverrideableData GetOverrideableData<TComponent, TOverrideableData>(IMapEntityBlueprint blueprint, MapEntityFormat format, IObjectSerializer objectSerializer)
            where TComponent : class, IMapEntityComponentBlueprint
            where TOverrideableData : class, IMapEntityComponentOverridableData
        {
            var result = blueprint.GetComponentBlueprint<TComponent>().CreateOverridableData() as TOverrideableData;
            format.PopulateOverridableData(objectSerializer, result);
            return result;
        }

        /// <summary>
        /// Keeps the map entities whose Id equals the given value and copies them into a new list.
        /// </summary>
        private static IEnumerable<MapEntityFormat> GetEntitiesOfType(this MapFormat mapFormat, ushort blueprintId)
        {
            List<MapEntityFormat> formats = new List<MapEntityFormat>();

            formats.AddRange(mapFormat.Contents.MapEntities.Where(x => x.Id == blueprintId));

            return formats;
        }
    }
}
