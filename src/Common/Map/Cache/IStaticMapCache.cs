/*
 * Static terrain cache, fetched per team: ground type per point, the underlying PathfinderCache,
 * and dirty points read into a caller list and then cleared.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public interface IStaticMapCache : IResetableCache, IMapPositionCache, IDisposable
    {
        MapGroundType GetGroundType(Vector2Int point);
        PathfinderCache PathfinderCache { get; }
        bool IsDirty { get; }
        void GetDirtyPoints(List<Vector2Int> outPoints);
        void SetPointsAsDirty(IEnumerable<Vector2Int> points);
        void ClearDirtyPoints();
    }
}
