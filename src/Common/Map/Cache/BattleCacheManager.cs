/*
 * Coordinates the pathfinding caches of a battle. It shares one static cache and one map-entity
 * cache across every team, and creates the per-team dynamic id caches, pathfinder caches and troop
 * distributors on first request. GetPathfinderCache applies and clears the shared dirty points
 * each time an existing team cache is requested, and GetCache simply delegates to it. ResetCaches
 * follows the same resize and reset order as the adventure manager.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using _2_GameDataLayer.Map.Cache;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using Fennelia.Networking.Photon;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Scripting;
using VectorExtensions = Bitwave.Platform.Unity.VectorExtensions;

namespace SongsOfConquest.Common.Map.Cache
{
    public class BattleCacheManager : IBattleCacheManager
    {
        public IEnumerable<IStaticMapCache> AllStaticCaches => _staticMapCacheList;
        public IEnumerable<IDynamicIdCache> AllDynamicIdCaches => _dynamicIdCaches.Values;
        public IEnumerable<IMapEntityMapCache> AllMapEntityCaches => _mapEntityMapCacheList;

        public IEnumerable<IPathfinderCache> AllPathfinderCaches => _pathfinderCaches.Values;
        
        private readonly IStaticMapCache _staticMapCache;
        private readonly IMapEntityMapCache _mapEntityCache;
        private readonly IBattleState _state;
        private readonly ICartographyConverter _cartographyConverter;
        private readonly IGameConfig _gameConfig;

        private List<IStaticMapCache> _staticMapCacheList = new List<IStaticMapCache>();
        private List<IMapEntityMapCache> _mapEntityMapCacheList = new List<IMapEntityMapCache>();
        
        private Dictionary<int, BattleDynamicIdCache> _dynamicIdCaches = new();
        private Dictionary<int, BattlePathfinderCache> _pathfinderCaches = new();
        
        private Dictionary<int, BattleTroopDistributor> _battleTroopDistributors = new();

        [Preserve]
        public BattleCacheManager( IStaticMapCache staticMapCache, IMapEntityMapCache mapEntityCache,
            IBattleState state, ICartographyConverter cartographyConverter, IGameConfig gameConfig )
        {
            _staticMapCache = staticMapCache;
            _staticMapCacheList.Add(_staticMapCache);
            _mapEntityCache = mapEntityCache;
            _mapEntityMapCacheList.Add(_mapEntityCache);
            _state = state;
            _cartographyConverter = cartographyConverter;
            _gameConfig = gameConfig;
        }


        public IStaticMapCache GetStaticCache( int teamId )
        {
            return _staticMapCache;
        }


        public IMapEntityMapCache GetMapEntityCache( int teamId )
        {
            return _mapEntityCache;
        }


        /// <summary>
        /// Created once per team at the battle map size and initialized, not reset, before it is
        /// stored.
        /// </summary>
        public IDynamicIdCache GetDynamicIdCache( int teamId )
        {
            if ( _dynamicIdCaches.TryGetValue( teamId, out var val ) )
            {
                return val;
            }
            
            var mapSize = _state.Map.Metadata.Size;
            {
                val = new( _state, teamId );
                val.Resize( new( mapSize.x, mapSize.y ) );
                val.Initialize();
                _dynamicIdCaches.Add( teamId, val );
                
                return val;
            }
        }


        /// <summary>
        /// Team ids are used as given, with no remapping of negative values.
        /// </summary>
        public IPathfinderCache GetPathfinderCache( int teamId )
        {
            CheckPathfinderCachesAndMarkDirty();

            // Only a request for an existing cache consumes dirty points. It rebuilds them in
            // every team's pathfinder cache, not just this one. The pooled lists go back to the
            // pool when the method returns.
            if ( _pathfinderCaches.TryGetValue( teamId, out var val ) )
            {
                using var dirtyPointsInMapEntityList = UnityEngine.Pool.ListPool<UnityEngine.Vector2Int>.Get( out var dirtyPointsInMapEntity );
                _mapEntityCache.GetDirtyPoints( dirtyPointsInMapEntity );

                using var dirtyPointsInStaticList = UnityEngine.Pool.ListPool<UnityEngine.Vector2Int>.Get( out var dirtyPointsInStatic );
                _staticMapCache.GetDirtyPoints( dirtyPointsInStatic );


                foreach ( var cache in AllPathfinderCaches )
                {
                    cache.RebuildDirtyPointsInCache( dirtyPointsInMapEntity, dirtyPointsInStatic );
                }

                // The flags and points are cleared after the rebuild so the same changes are not
                // applied twice.
                _mapEntityCache.IsDirty = false;
                _mapEntityCache.ClearDirtyPoints();
                _staticMapCache.ClearDirtyPoints();

                return val;
            }
            else
            {
                // A newly created cache is only initialized, not reset. Pending dirty points stay
                // in place until a later request for an existing cache.
                val = new( _state, GetStaticCache( teamId ), GetDynamicIdCache( teamId ), GetMapEntityCache( teamId ),
                    teamId );
                val.Initialize();

                _pathfinderCaches.Add( teamId, val );

                return val;
            }
        }


        /// <summary>
        /// Created lazily per team on top of that team's dynamic id cache, which is created if
        /// needed.
        /// </summary>
        public IBattleTroopDistributor GetBattleTroopDistributor( int teamId )
        {
            if ( _battleTroopDistributors.TryGetValue( teamId, out var val ) )
            {
                return val;
            }

            {
                val = new( _gameConfig, GetDynamicIdCache( teamId ), _cartographyConverter );
                val.Initialize();
                _battleTroopDistributors.Add( teamId, val );

                return val;
            }
        }


        /// <summary>
        /// Empties the dynamic cache dictionary, disposes the shared static cache, and disposes and
        /// drops every pathfinder cache and troop distributor.
        /// </summary>
        public void Dispose()
        {
            _dynamicIdCaches.Clear();

            _staticMapCache.Dispose();

            foreach ( var cache in _pathfinderCaches )
            {
                cache.Value.Dispose();
            }

            _pathfinderCaches.Clear();

            foreach ( var itemPair in _battleTroopDistributors )
            {
                itemPair.Value.Dispose();
            }

            _battleTroopDistributors.Clear();
        }

        
        
        #region ICacheManager Implementation

                
        /// <summary>
        /// When pathfinder caches exist, only they are resized and reset. The shared caches are
        /// reset directly only when none exist, and dynamic caches of teams with a pathfinder cache
        /// are skipped.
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
                    cache.SetMapSize( new UnityEngine.Vector2Int( mapWidth, mapHeight ) );
                    cache.Reset();
                }

                foreach ( var cache in AllMapEntityCaches )
                {
                    cache.SetMapSize( new UnityEngine.Vector2Int( mapWidth, mapHeight ) );
                    cache.Reset();
                }
            }

            foreach ( var dynamicIdCachePair in _dynamicIdCaches )
            {
                if ( recreatedFromPathfinderCache.Contains( dynamicIdCachePair.Key ) ) continue;
                dynamicIdCachePair.Value.Resize( new Unity.Mathematics.int2( mapWidth, mapHeight ) );
                dynamicIdCachePair.Value.Reset( true );
            }
        }
        
        #endregion
        
        #region IPathfinderCacheProvider Implementation

        /// <summary>
        /// Dirty-point handling happens inside GetPathfinderCache rather than here.
        /// </summary>
        public PathfinderCache GetCache(int cacheId, PathfinderCacheType type)
        {
            return GetPathfinderCache(cacheId).GetCache(type);
        }

        public sbyte GetElevation(Vector2Int point)
        {
            return _state.Map.Contents.GetElevation( _state.Map.PointToIndex(point) );
        }
        
        #endregion
        
        private void CheckPathfinderCachesAndMarkDirty()
        {
            if ( _mapEntityCache.IsDirty || _staticMapCache.IsDirty )
            {
                foreach ( var cache in AllPathfinderCaches )
                {
                    cache.MarkCacheToRebuild();
                }
            }
        }
    }
}
