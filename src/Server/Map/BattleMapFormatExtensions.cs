/*
 * Lists the battle map's troop spawn points of one kind in a fixed order. Each matching entity's
 * spawn point type is read from its overrides, and points of type Unknown are dropped.
 * TroopSpawnPointType.Any keeps every other kind.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Server.Map
{
    public static class BattleMapFormatExtensions
    {
        public static EntitySpawnPointsEntry[] GetEntitySpawnPoints(this MapFormat mapFormat, IObjectSerializer objectSerializer, IMapEntityBlueprint blueprint, TroopSpawnPointType type)
        {
            List<EntitySpawnPointsEntry> entities = mapFormat.GetEntitiesOfType(blueprint.Id).Select(entityFormat =>
            {
                var testData = blueprint.GetComponentBlueprint<BattleTroopSpawnpointComponent>().CreateOverridableData() as BattleTroopSpawnpointComponentOverridableData;
                
                entityFormat.PopulateOverridableData(objectSerializer, testData);
                
                // When the as cast yields null, the point falls back to the Reserve type.
                return new EntitySpawnPointsEntry()
                {
                    Point = new Vector2Int((int) entityFormat.X, (int) entityFormat.Y),
                    type = testData != null ? testData.Type : TroopSpawnPointType.Reserve
                };
            }).Where(entityFormat =>
            {
                return entityFormat.type != TroopSpawnPointType.Unknown && (type == TroopSpawnPointType.Any || entityFormat.type == type);
            }).ToList();

            // Orders points by type, then by x ascending, then by y descending. For example,
            // points (0,2), (0,5) and (1,0) of one type come out as (0,5), (0,2), (1,0).
            entities.Sort((a, b) =>
            {
                int result = a.type.CompareTo(b.type);
                if (result != 0)
                    return result;
                result = a.Point.x.CompareTo(b.Point.x);
                if (result != 0)
                    return result;
                return b.Point.y.CompareTo(a.Point.y);
            });

            return entities.ToArray();
        }

        /// <summary>
        /// Keeps the map entities whose Id equals blueprintId and copies them into a new list.
        /// </summary>
        private static IEnumerable<MapEntityFormat> GetEntitiesOfType(this MapFormat mapFormat, ushort blueprintId)
        {
            List<MapEntityFormat> formats = new List<MapEntityFormat>();

            formats.AddRange(mapFormat.Contents.MapEntities.Where(x => x.Id == blueprintId));

            return formats;
        }
    }
}
