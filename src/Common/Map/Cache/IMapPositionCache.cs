using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    /// <summary>
    /// Per-tile terrain layers of a map; TravelCost is what the pathfinder reads for each tile
    /// (PositiveInfinity for impassable tiles).
    /// </summary>
    public interface IMapPositionCache
    {
        IMapPositionCacheItem<float> TravelCost { get; }
        void SetMapSize(Vector2Int size);
    }
}
