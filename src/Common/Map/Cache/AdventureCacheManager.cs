/*
 * Coordinates the pathfinding caches of the adventure map. It shares one static cache and one
 * map-entity cache across every team, and keeps a dynamic id cache and a pathfinder cache per
 * team, created lazily on first request. GetCache is the entry point for pathfinding: it first
 * applies the pending dirty points of the shared caches to every dynamic and pathfinder cache,
 * then clears them, then returns the requested team's cache. ResetCaches resizes and resets the
 * caches after the map size changes.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking.Photon;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate;
using _2_GameDataLayer.Map.Cache;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Pool;
using VectorExtensions = Bitwave.Platform.Unity.VectorExtensions;
using Object = System.Object;
using Fennelia.Utilities;
using Zenject;
using PathfinderCache = Fennelia.Pathfinding.PathfinderCache;
using MapExploration = SongsOfConquest.Common.Gamestate.MapExploration;
using SongsOfConquest.Common.Entities;
using System;
using Fennelia.Utilities.Collections;
using Fennelia.Collections;
using Fennelia.Analytics;
using SongsOfConquest.Common;
using UnityEngine.Scripting;


namespace SongsOfConquest.Common.Map.Cache
{
    public class AdventureCacheManager : ICacheManager
    {
        /// <summary>
        /// The single static cache returned for every team id. It is also the only entry in
        /// _staticMapCacheList.
        /// </summary>
        IStaticMapCache _staticMapCache;

        private DiContainer _container;

        private List<IStaticMapCache> _staticMapCacheList = new List<IStaticMapCache>();
        private ICommonAdventureFacade _adventureFacade;
        private IMapEntityMapCache _mapEntityMapCache;
        private List<IMapEntityMapCache> _mapEntityMapCacheList = new List<IMapEntityMapCache>();
        private IAdventureState _state;
        private IWielderLookup _wielderLookup;


        public IEnumerable<IStaticMapCache> AllStaticCaches => _staticMapCacheList;
        public IEnumerable<IDynamicIdCache> AllDynamicIdCaches => _dynamicIdCaches.Values;
        public IEnumerable<IMapEntityMapCache> AllMapEntityCaches => _mapEntityMapCacheList;

        private Dictionary<int, AdventureDynamicIdCache> _dynamicIdCaches = new();
        public IEnumerable<IPathfinderCache> AllPathfinderCaches => _pathfinderCaches.Values;
        private Dictionary<int, AdventurePathfinderCache> _pathfinderCaches = new();


        /// <summary>
        /// Resolved from the container on first use rather than injected, and then kept.
        /// </summary>
        private ICommonAdventureFacade AdventureFacade => _adventureFacade ??= _container.Resolve<ICommonAdventureFacade>();

        /// <summary>
        /// When pathfinder caches exist, only they are resized and reset here. The shared static
        /// and map-entity caches are reset directly only when no team has a pathfinder cache yet.
        /// </summary>
        public void ResetCaches( int mapWidth, int mapHeight )
        {
            var recreatedFromPathfinderCache = new List<int>();
            foreach ( var pathfinderCache in _pathfinderCaches )
            {
                pathfinderCache.Value.SetMapSize( new Vector2Int( mapWidth, mapHeight ) );
                pathfinderCache.Value.Reset();
                recreatedFromPathfinderCache.Add( pathfinderCache.Key );
            }

            if ( recreatedFromPathfinderCache.Count == 0 )
            {
                foreach ( var cache in AllStaticCaches )
                {
                    cache.SetMapSize( new Vector2Int( mapWidth, mapHeight ) );
                    cache.Reset();
                }

                foreach ( var cache in AllMapEntityCaches )
                {
                    cache.SetMapSize( new Vector2Int( mapWidth, mapHeight ) );
                    cache.Reset();
                }
            }

            foreach ( var dynamicIdCachePair in _dynamicIdCaches )
            {
                // Dynamic caches of teams whose pathfinder cache was just reset are skipped. Only
                // the other teams' dynamic caches are resized and reset here.
                if ( recreatedFromPathfinderCache.Contains( dynamicIdCachePair.Key ) ) continue;
                dynamicIdCachePair.Value.Resize( new int2( mapWidth, mapHeight ) );
                dynamicIdCachePair.Value.Reset( true );
            }
        }

        /// <summary>
        /// Scratch lists that GetCache reuses on every call and empties before it returns.
        /// </summary>
        private readonly List<Vector2Int> _cachedMapEntityDirtyPointList = new List<Vector2Int>();
        private readonly List<Vector2Int> _cachedStaticDirtyPointList = new List<Vector2Int>();

        [Preserve]
        public AdventureCacheManager( IAdventureState state, IWielderLookup wielderLookup,
            IMapEntityMapCache mapEntityMapCache, IStaticMapCache staticMapCache, DiContainer container)
        {
            _state = state;
            _wielderLookup = wielderLookup;
            _mapEntityMapCache = mapEntityMapCache;
            _mapEntityMapCacheList.Add( mapEntityMapCache );
            _staticMapCache = staticMapCache;
            _container = container;
            _staticMapCacheList.Add( _staticMapCache );
        }

        public IStaticMapCache GetStaticCache( int teamId )
        {
            return _staticMapCache;
        }


        public IMapEntityMapCache GetMapEntityCache( int teamId )
        {
            return _mapEntityMapCache;
        }


        /// <summary>
        /// Created once per team, at the current level map size, and reset before it is stored.
        /// Later calls return the same instance.
        /// </summary>
        public IDynamicIdCache GetDynamicIdCache( int teamId )
        {
            if ( _dynamicIdCaches.TryGetValue( teamId, out AdventureDynamicIdCache val ) )
            {
                return val;
            }
            
            var mapSize = _state.LevelState.Map.Metadata.Size;
            {
                val = new( _wielderLookup, _staticMapCache, teamId, AdventureFacade );
                val.Resize( new int2( mapSize.x, mapSize.y ) );
                val.Reset( true );
                _dynamicIdCaches.Add( teamId, val );
                
                return val;
            }
        }


        /// <summary>
        /// Every negative team id maps to key 8, so all such callers share one cache.
        /// </summary>
        public IPathfinderCache GetPathfinderCache( int teamId )
        {
            if ( teamId < 0 )
            {
                teamId = 8;
            }

            // Runs before the lookup, so that any existing cache is marked for rebuild whenever
            // the shared caches report changes.
            CheckPathfinderCachesAndMarkDirty();

            if ( _pathfinderCaches.TryGetValue( teamId, out var val ) )
            {
                return val;
            }
            else
            {
                // A new cache takes the shared static and map-entity caches, and the team's
                // dynamic cache, which is created if needed. It is initialized and reset before it
                // is stored.
                val = new( _state, GetStaticCache( teamId ), GetDynamicIdCache( teamId ), GetMapEntityCache( teamId ),
                    teamId );
                val.Initialize();
                val.Reset();
                
                _pathfinderCaches.Add( teamId, val );

                return val;
            }
        }


        /// <summary>
        /// Disposes the per-team dynamic caches, the shared static cache and every pathfinder
        /// cache, and empties both dictionaries. The shared map-entity cache is not disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach ( var caches in _dynamicIdCaches.Values )
            {
                caches.Dispose();
            }

            _dynamicIdCaches.Clear();

            _staticMapCache.Dispose();

            foreach ( var cache in _pathfinderCaches )
            {
                cache.Value.Dispose();
            }

            _pathfinderCaches.Clear();
        }
        
        
        #region IPathfinderCacheProvider Implementation

        /// <summary>
        /// Dirty points are gathered once and applied to all caches, not only the requested one.
        /// Map-entity changes update every dynamic id cache first, only when there are any. Then
        /// each pathfinder cache rebuilds both point sets.
        /// </summary>
        public PathfinderCache GetCache(int cacheId, PathfinderCacheType type)
        {
            _mapEntityMapCache.GetDirtyPoints(_cachedMapEntityDirtyPointList);
            _staticMapCache.GetDirtyPoints(_cachedStaticDirtyPointList);

            if ( _cachedMapEntityDirtyPointList.Count > 0 )
            {
                foreach ( var item in _dynamicIdCaches.Values )
                {
                    item.RecalculateDirtyMapEntityPoints(_cachedMapEntityDirtyPointList);
                }
            }

            foreach (var item in AllPathfinderCaches)
            {
                item.RebuildDirtyPointsInCache(_cachedMapEntityDirtyPointList, _cachedStaticDirtyPointList);
            }
            
            // Clearing after the rebuild makes each batch of dirty points apply once. Points added
            // after this wait for the next call.
            _mapEntityMapCache.IsDirty = false;
            _mapEntityMapCache.ClearDirtyPoints();
            _staticMapCache.ClearDirtyPoints();

            _cachedMapEntityDirtyPointList.Clear();
            _cachedStaticDirtyPointList.Clear();

            return GetPathfinderCache(cacheId).GetCache(type);
        }

        /// <summary>
        /// Reads straight from the current level map, not from any cache.
        /// </summary>
        public sbyte GetElevation(Vector2Int point)
        {
            return _state.LevelState.Map.Contents.GetElevation( _state.LevelState.Map.PointToIndex(point) );
        }
        
        #endregion

        /// <summary>
        /// Only marks caches for rebuild. The rebuild itself happens inside the pathfinder caches.
        /// </summary>
        private void CheckPathfinderCachesAndMarkDirty()
        {
            if ( _mapEntityMapCache.IsDirty || _staticMapCache.IsDirty )
            {
                foreach ( var cache in AllPathfinderCaches )
                {
                    cache.MarkCacheToRebuild();
                }
            }
        }
    }
}
