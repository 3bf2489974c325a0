/*
 * Pairs a grid point with a troop spawn point type.
 */
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Server.Map
{
    public struct EntitySpawnPointsEntry
    {
        public Vector2Int Point;
        public TroopSpawnPointType type;
    }
}
