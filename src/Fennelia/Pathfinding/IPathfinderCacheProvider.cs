using UnityEngine;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Hands the pathfinder the up-to-date tile costs of one team (the cache id) for a cache type.
    /// </summary>
    public interface IPathfinderCacheProvider
    {
        PathfinderCache GetCache(int cacheId, PathfinderCacheType type);
        sbyte GetElevation(Vector2Int point);
    }
}
