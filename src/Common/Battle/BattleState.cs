/*
 * Resolves a bacteria owner inside a battle state from an id and a type, and builds
 * BattleSurroundings, a serializable snapshot of map tiles around a battle position. The map-based
 * constructor samples a center tile and three tiles one row up, then overwrites each tile's
 * decoration with the first value from 1 to 3 found along a list of nearby points. Without a
 * usable map, or through the constructor that takes no map, only position and faction indices are
 * set. BattleSurroundingTile keeps its type within its minimum by turning a stored or assigned 0
 * into 1.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public static class BattleStateExtensions
    {
        /// <summary>
        /// Checks run in a fixed order and the first interface the type implements decides which
        /// collection is searched; an unknown id returns null, while a null or unsupported type
        /// throws. Both IMapEntityState and IMapEntity resolve against MapEntityStates.
        /// </summary>
        public static IBacteriaOwner GetBacteriaOwner(this IBattleState state, int stateId, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (typeof(ICommanderState).IsAssignableFrom(type))
            {
                return state.BattleCommanders.FirstOrDefault(x => x.Id == stateId);
            }
            else if (typeof(IBattleTroopState).IsAssignableFrom(type))
            {
                return state.BattleTroops.FirstOrDefault(x => x.Id == stateId);
            }
            else if (typeof(IArtifactState).IsAssignableFrom(type))
            {
                return state.Artifacts.FirstOrDefault(x => x.Id == stateId);
            }
            else if (typeof(IResearchState).IsAssignableFrom(type))
            {
                return state.ResearchStates.FirstOrDefault(x => x.Id == stateId);
            }
            else if (typeof(ITeamState).IsAssignableFrom(type))
            {
                return state.BattleTeams.FirstOrDefault(x => x.Id == stateId);
            }
            else if (typeof(IMapEntityState).IsAssignableFrom(type) || typeof(IMapEntity).IsAssignableFrom(type))
            {
                return state.MapEntityStates.FirstOrDefault(x => x.Id == stateId);
            }
            else
            {
                throw new InvalidOperationException("type " + type.Name + " is not supported");
            }
        }
    }

    [Serializable] 
    public class BattleSurroundings
    {
        public Vector2Int position;
        public int attackingFactionIndex;
        public int defendingFactionIndex;
        public BattleSurroundingTile west;
        public BattleSurroundingTile north;
        public BattleSurroundingTile east;
        public BattleSurroundingTile center;
        /// <summary>
        /// Not serialized, so a deserialized instance reads as valid whatever its source reported.
        /// </summary>
        [NonSerialized] private bool _isInvalid;

        public bool isValid => !_isInvalid;

        public BattleSurroundings(MapFormat map, Vector2Int point, int attackingFactionIndex, int defendingFactionIndex)
        {
            position = point;
            
            this.attackingFactionIndex = attackingFactionIndex;
            this.defendingFactionIndex = defendingFactionIndex;
            // A null map or a map whose size has zero magnitude marks the instance invalid, and
            // the early return below leaves all four tiles at their defaults.
            _isInvalid = map == null || map.Metadata.Size.magnitude <= 0;

            if (!isValid) return;

            center = TryGetTile(map, point);
            // North samples (0,1), while east and west take the diagonal points (1,1) and (-1,1)
            // on that same upper row.
            north = TryGetTile(map, point + new Vector2Int(0, 1));
            east = TryGetTile(map, point + new Vector2Int(1, 1));
            west = TryGetTile(map, point + new Vector2Int(-1, 1));
            
            // Each scan list is checked in order: with point (10,10), if (10,10) holds decoration
            // 5 and (10,9) holds 2, the center gets 2; if no point holds 1 to 3, it gets 0.
            center.decoration = GetBestDecoration(map, new []
            {
                point + new Vector2Int(0, 0), 
                point + new Vector2Int(0, -1),
                point + new Vector2Int(0, -2)
            });
            
            north.decoration = GetBestDecoration(map, new []
            {
                point + new Vector2Int(0, 1), 
                point + new Vector2Int(0, 2),
                point + new Vector2Int(0, 3), 
                point + new Vector2Int(0, 4)
            });
            
            east.decoration = GetBestDecoration(map, new []
            {
                point + new Vector2Int(1, 0), 
                point + new Vector2Int(2, 0),
                point + new Vector2Int(1, 1), 
                point + new Vector2Int(1, -1), 
                point + new Vector2Int(2, 1), 
                point + new Vector2Int(2, -1)
            });
            
            west.decoration = GetBestDecoration(map, new []
            {
                point + new Vector2Int(-1, 0), 
                point + new Vector2Int(-2, 0),
                point + new Vector2Int(-1, 1), 
                point + new Vector2Int(-1, -1), 
                point + new Vector2Int(-2, 1), 
                point + new Vector2Int(-2, -1)
            });
        }

        /// <summary>
        /// Builds valid surroundings with no tile data; every tile keeps its default values.
        /// </summary>
        public BattleSurroundings(Vector2Int point, int attackingFactionIndex, int defendingFactionIndex)
        {
            position = point;
            
            this.attackingFactionIndex = attackingFactionIndex;
            this.defendingFactionIndex = defendingFactionIndex;
            _isInvalid = false;
        }
        
        /// <summary>
        /// Decoration values outside 1 to 3 are skipped, and 0 is returned when none of the points
        /// qualify.
        /// </summary>
        private static byte GetBestDecoration(MapFormat map, Vector2Int[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                var tile = TryGetTile(map, points[i]);
                if(tile.decoration >= 1 && tile.decoration <= 3)
                {
                    return tile.decoration;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads all seven content arrays at the single index from PointToIndex with no range check
        /// of its own, and always leaves mapEntity at its default.
        /// </summary>
        private static BattleSurroundingTile TryGetTile(MapFormat map, Vector2Int point)
        {
            var i = map.PointToIndex(point);
            return new BattleSurroundingTile
            {
                theme = map.Contents.ThemesArray[i],
                type = map.Contents.TypesArray[i],
                decoration = map.Contents.DecorationsArray[i],
                standaloneDecoration = map.Contents.StandaloneDecorationsArray[i],
                effects = map.Contents.EffectsArray[i],
                water = map.Contents.WaterArray[i],
                elevation = map.Contents.ElevationsArray[i],
                mapEntity = default(BattleSurroundingMapEntity)
            };
        }
    }

    [Serializable]
    public struct BattleSurroundingTile
    {
        /// <summary>
        /// Floor for the tile type: a stored 0, as in a default struct, reads as 1, and assigning 0
        /// stores 1.
        /// </summary>
        private const byte minAllowedType = 1;

        [Range(0, 3)]
        public byte theme;
        /// <summary>
        /// FormerlySerializedAs keeps data saved under the old field name "type" loading into
        /// _type.
        /// </summary>
        [Range(1, 4), SerializeField, UnityEngine.Serialization.FormerlySerializedAs("type")]
        private byte _type;
        public byte decoration;
        public byte standaloneDecoration;
        public byte effects;
        public byte water;
        public byte elevation;
        public BattleSurroundingMapEntity mapEntity;

        public byte type
        {
            get => _type == 0 ? minAllowedType : _type;
            set => _type = value == 0 ? minAllowedType : value;
        }
    }
}
