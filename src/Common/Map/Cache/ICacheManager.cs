using System;
using System.Collections.Generic;
using Fennelia.Pathfinding;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    /// <summary>
    /// Gives out caches for each team and owns them; disposing the manager is expected to release
    /// them.
    /// </summary>
    public interface ICacheManager : IPathfinderCacheProvider, IDisposable
    {
        /// <summary>
        /// Cannot be cached, it's too costly to do so.
        /// </summary>
        IStaticMapCache GetStaticCache(int teamId);
        IDynamicIdCache GetDynamicIdCache(int teamId);
        IMapEntityMapCache GetMapEntityCache(int teamId);
        IPathfinderCache GetPathfinderCache(int teamId);
        
        /// <summary>
        /// The All collections enumerate the caches of every team, for example for bulk dirty-point
        /// processing.
        /// </summary>
        IEnumerable<IStaticMapCache> AllStaticCaches { get; }
        IEnumerable<IDynamicIdCache> AllDynamicIdCaches { get; }
        IEnumerable<IMapEntityMapCache> AllMapEntityCaches { get; }
        IEnumerable<IPathfinderCache> AllPathfinderCaches { get; }

        /// <summary>
        /// This resets even the static cache, so call it cautiously.
        /// </summary>
        void ResetCaches(int mapWidth, int mapHeight);
    }
}
