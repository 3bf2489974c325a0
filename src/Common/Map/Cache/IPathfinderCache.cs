/*
 * Pathfinding cost layer, fetched per team: ground type, travel cost and static cost per point.
 * RebuildDirtyPointsInCache takes dirty points from both the entity cache and the static cache,
 * and MarkCacheToRebuild requests a rebuild. Reach and path results are memoised per cache type:
 * each Try method returns an isCached flag with the points, and the matching Store method records
 * points found after a miss for the same origin and reach, or the same endpoints.
 */
using System;
using System.Collections.Generic;
using Fennelia.Pathfinding;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public interface IPathfinderCache : IResetableCache, IDisposable
    {
        MapGroundType GetGroundType(Vector2Int point);
        /// <summary>
        /// addExplorationCost defaults to true, so a caller that wants the cost without exploration
        /// must pass false.
        /// </summary>
        float GetTravelCost(Vector2Int position, bool addExplorationCost = true);
        float GetStaticTravelCost(Vector2Int point);
        void SetMapSize(Vector2Int point);
        void RebuildDirtyPointsInCache(IEnumerable<Vector2Int> mapEntityDirtyPoints, IEnumerable<Vector2Int> staticCacheDirtyPoints);
        void MarkCacheToRebuild();
        PathfinderCache GetCache(PathfinderCacheType type);
        (bool isCached, IEnumerable<PathNode> points) TryGetCachedPointsWithinReach(Vector2Int point, float reach, PathfinderCacheType cacheType);
        void StoreCachedPointsWithinReach(Vector2Int origin, float reach, PathfinderCacheType cacheType, IEnumerable<PathNode> points);
        (bool isCached, IEnumerable<PathNode> points) TryGetCachedPointsInPath(Vector2Int start, Vector2Int destination, PathfinderCacheType cacheType);
        void StoreCachedPointsInPath(Vector2Int start, Vector2Int destination, PathfinderCacheType cacheType, IEnumerable<PathNode> points);
    }
}
