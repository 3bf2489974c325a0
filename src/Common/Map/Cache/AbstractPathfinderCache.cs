/*
 * Builds one team's per-cell pathfinding data by adding up static terrain cost, the entity cost
 * for this team, the dynamic occupant cost and an exploration cost supplied by the subclass.
 * Results live in two arrays: the default one and an IgnoreDestroyItems variant where things
 * removed on interaction are cheap; IgnoreMapOccupation is served by the static cache's own array.
 * Reset fills both arrays from scratch, while RebuildDirtyPointsInCache recomputes only the dirty
 * cells of the source caches. Memoized reach and path results are dropped whenever a rebuild is
 * pending. Initialize must run before Reset.
 */
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Map.Cache
{
    public abstract class AbstractPathfinderCache : IPathfinderCache
    {
        protected abstract float GetExplorationCost(Vector2Int point);

        /// <summary>
        /// The team whose view of blocking locations GetForTeam uses.
        /// </summary>
        protected readonly int _teamId;

        protected abstract MapFormat Map { get; }
        /// <summary>
        /// This field is not assigned in this class; GetTravelCost dereferences it, so it must be
        /// set before that call.
        /// </summary>
        protected ITeamState _teamState;
        
        private IStaticMapCache _staticCache;
        private IDynamicIdCache _dynamicCache;
        private IMapEntityMapCache _mapEntityCache;

        private PathfinderCache _defaultPathfinderCache;
        private PathfinderCache _customPathfinderCache;

        /// <summary>
        /// Memoized query results keyed by the exact origin, reach or destination, and cache type;
        /// the float reach has to match exactly for a hit.
        /// </summary>
        private Dictionary<(Vector2Int, float, PathfinderCacheType), IEnumerable<PathNode>> _cachedPointsWithinReach = new Dictionary<(Vector2Int, float, PathfinderCacheType), IEnumerable<PathNode>>();
        private Dictionary<(Vector2Int, Vector2Int, PathfinderCacheType), IEnumerable<PathNode>> _cachedPointsInPath = new Dictionary<(Vector2Int, Vector2Int, PathfinderCacheType), IEnumerable<PathNode>>();

        private bool _shouldRebuildCache;

        /// <summary>
        /// True while the dynamic cache still has dirty cells or while a rebuild has marked the
        /// memo stale.
        /// </summary>
        private bool ShouldRebuildCache => _dynamicCache.IsDirty || _shouldRebuildCache;

        [Inject]
        protected AbstractPathfinderCache(IStaticMapCache staticCache, IDynamicIdCache dynamicCache, IMapEntityMapCache mapEntityCache, int teamId)
        {
            _staticCache = staticCache;
            _dynamicCache = dynamicCache;
            _mapEntityCache = mapEntityCache;

            _teamId = teamId;
        }

        /// <summary>
        /// Sizes the arrays and child caches from the map metadata; Reset indexes the arrays, so
        /// this must come first.
        /// </summary>
        public void Initialize()
        {
            SetMapSize(Map.Metadata.Size);
        }

        public float GetStaticTravelCost(Vector2Int point)
        {
            return _staticCache.TravelCost.GetValue(point);               
        }

        public float GetTravelCost(Vector2Int position, bool addExplorationCost = true)
        {
            // For a human player, a query without exploration cost bypasses the arrays, which were
            // filled with exploration cost included.
            if (!addExplorationCost && _teamState.IsHumanPlayer())
            {
                return CalculateTravelCost(position, PathfinderCacheType.Default, false);
            }
            
            // While a rebuild is pending the stored array may be stale, so the cost is computed
            // live instead.
            if (ShouldRebuildCache)
            {
                return CalculateTravelCost(position, PathfinderCacheType.Default, addExplorationCost);
            }

            var linearIndex = Map.PointToIndex(position);
            return _defaultPathfinderCache.Array[linearIndex].travelCost;
        }

        private float CalculateTravelCost(Vector2Int position, PathfinderCacheType type, bool addExplorationCost = true)
        {
            float staticTravelCost = _staticCache.TravelCost.GetValue(position);
            float entityTravelCost = _mapEntityCache.GetForTeam(position, _teamId);

            // In the IgnoreDestroyItems variant, a cell holding something removed after
            // interaction costs 0.5 instead of its entity cost, so paths can pass through it
            // instead of meeting Infinity.
            if (type == PathfinderCacheType.IgnoreDestroyItems)
            {
                if (_mapEntityCache.DestroysAfterInteraction(position))
                {
                    entityTravelCost = 0.5f;
                }
            }

            float dynamicCost = _dynamicCache.GetCost(position.ToInt2());

            float explorationCost = addExplorationCost ? GetExplorationCost(position) : 0;
            // The result is the sum of four parts, e.g. static 1 + entity 0 + dynamic 2 +
            // exploration 0.5 = 3.5; an Infinity entity cost makes the sum Infinity unless it was
            // replaced by 0.5 above.
            return staticTravelCost + entityTravelCost + dynamicCost + explorationCost;
        }

        public MapGroundType GetGroundType(Vector2Int point)
        {
            return _staticCache.GetGroundType(point);             
        }

        public sbyte GetElevation(Vector2Int point)
        {
            return Map.Contents.GetElevation(Map.PointToIndex(point));
        }

        public bool IsInteractionPoint(Vector2Int point)
        {
            return _mapEntityCache.IsInteractionPoint(point);
        }

        public virtual void Reset()
        {
            // The child caches are reset first, so each recomputed cell reads their fresh state.
            _staticCache.Reset();
            _dynamicCache.Reset(true);
            _mapEntityCache.Reset();

            for (int i = 0; i < _defaultPathfinderCache.Array.Length; i++)
            {
                var point = Map.IndexToPoint(i);
                var elevation = GetElevation(point);
                // A cell with any dynamic occupant cannot be the end point of a move.
                var hasEmpty = !_dynamicCache.HasAt(point);

                var travelCost = CalculateTravelCost(point, PathfinderCacheType.Default);
                _defaultPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = travelCost,
                    elevation = elevation,
                    canEndMoveAt = hasEmpty
                };

                var ignoreTravelCost = CalculateTravelCost(point, PathfinderCacheType.IgnoreDestroyItems);
                _customPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = ignoreTravelCost,
                    elevation = elevation,
                    canEndMoveAt = hasEmpty
                };
            }
            // Entity and static dirty marks are cleared because every cell was just recomputed;
            // the dynamic dirty points are left for RebuildDirtyPointsInCache.
            _mapEntityCache.IsDirty = false;
            _staticCache.ClearDirtyPoints();

            ClearCaches();
        }

        public void RebuildDirtyPointsInCache(IEnumerable<Vector2Int> mapEntityDirtyPoints, IEnumerable<Vector2Int> staticCacheDirtyPoints)
        {
            // Each pass recomputes the whole cell, so a point dirty in several sources is simply
            // recalculated again with the same inputs.
            foreach (var point in staticCacheDirtyPoints)
            {
                var i = Map.PointToIndex(point);

                var elevation = GetElevation(point);

                var travelCost = CalculateTravelCost(point, PathfinderCacheType.Default);
                // Static and entity passes read occupancy from the dynamic cache; the dynamic pass comes last
                // so a tile that is both static-dirty and occupied ends up false.
                _defaultPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = travelCost,
                    elevation = elevation,
                    canEndMoveAt = !_dynamicCache.HasAt(point)
                };

                var ignoreTravelCost = CalculateTravelCost(point, PathfinderCacheType.IgnoreDestroyItems);
                _customPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = ignoreTravelCost,
                    elevation = elevation,
                    canEndMoveAt = !_dynamicCache.HasAt(point)
                };

                // Any recomputed cell makes the memoized reach and path results stale.
                _shouldRebuildCache = true;
            }

            foreach (var point in mapEntityDirtyPoints)
            {
                var i = Map.PointToIndex(point);

                var elevation = GetElevation(point);

                var travelCost = CalculateTravelCost(point, PathfinderCacheType.Default);
                _defaultPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = travelCost,
                    elevation = elevation,
                    canEndMoveAt = !_dynamicCache.HasAt(point)
                };

                var ignoreTravelCost = CalculateTravelCost(point, PathfinderCacheType.IgnoreDestroyItems);
                _customPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = ignoreTravelCost,
                    elevation = elevation,
                    canEndMoveAt = !_dynamicCache.HasAt(point)
                };

                _shouldRebuildCache = true;
            }

            foreach (var point in _dynamicCache.GetDirtyPoints())
            {
                var i = Map.PointToIndex(point);


                var elevation = GetElevation(point);
                var hasEmpty = !_dynamicCache.HasAt(point);

                var travelCost = CalculateTravelCost(point, PathfinderCacheType.Default);
                _defaultPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = travelCost,
                    elevation = elevation,
                    canEndMoveAt = hasEmpty
                };

                var ignoreTravelCost = CalculateTravelCost(point, PathfinderCacheType.IgnoreDestroyItems);
                _customPathfinderCache.Array[i] = new CachePoint()
                {
                    travelCost = ignoreTravelCost,
                    elevation = elevation,
                    canEndMoveAt = hasEmpty
                };

                _shouldRebuildCache = true;
            }

            // Only the dynamic cache's dirty set is cleared here; the two sets passed in are not
            // cleared.
            _dynamicCache.ClearDirtyPoints();
        }

        public void MarkCacheToRebuild()
        {
            _shouldRebuildCache = true;
        }

        public void Dispose()
        {
            // The dynamic cache and the entity cache are not disposed here.
            _defaultPathfinderCache.Dispose();
            _customPathfinderCache.Dispose();
            _staticCache.Dispose();
        }

        public void SetMapSize(Vector2Int point)
        {
            var mapSize = Map.Metadata.Size;
            // An array is replaced only when its dimensions differ from the requested size, and
            // the new one takes its size from the map metadata.
            if (_defaultPathfinderCache.Dimensions.x != point.x || _defaultPathfinderCache.Dimensions.y != point.y)
            {
                _defaultPathfinderCache.Dispose();
                _defaultPathfinderCache = new PathfinderCache(mapSize.x, mapSize.y);;
            }

            if (_customPathfinderCache.Dimensions.x != point.x || _customPathfinderCache.Dimensions.y != point.y)
            {
                _customPathfinderCache.Dispose();
                _customPathfinderCache = new PathfinderCache(mapSize.x, mapSize.y);
            }

            _staticCache.SetMapSize(point);
            _dynamicCache.Resize(point.ToInt2());
            _mapEntityCache.SetMapSize(point);
        }

        public (bool isCached, IEnumerable<PathNode> points) TryGetCachedPointsWithinReach(Vector2Int point, float reach, PathfinderCacheType cacheType)
        {
            // A pending rebuild drops both memo tables, resets the flag and reports a miss; while
            // the dynamic cache stays dirty, every call keeps missing.
            if (ShouldRebuildCache)
            {
                ClearCaches();
                return (false, null);
            }

            if (!_cachedPointsWithinReach.TryGetValue((point, reach, cacheType), out var cachedPoints))
            {
                return (false, null);
            }

            return (true, cachedPoints);
        }

        public void StoreCachedPointsWithinReach(Vector2Int origin, float reach, PathfinderCacheType cacheType, IEnumerable<PathNode> points)
        {
            if (ShouldRebuildCache)
            {
                ClearCaches();
                return;
            }

            // Dictionary.Add throws on a key that is already stored, so a key must not be stored
            // twice between clears.
            _cachedPointsWithinReach.Add((origin, reach, cacheType), points);
        }

        public (bool isCached, IEnumerable<PathNode> points) TryGetCachedPointsInPath(Vector2Int start, Vector2Int destination, PathfinderCacheType cacheType)
        {
            if (ShouldRebuildCache)
            {
                ClearCaches();
                return (false, null);
            }

            if (!_cachedPointsInPath.TryGetValue((start, destination, cacheType), out var cachedPoints))
            {
                return (false, null);
            }

            return (true, cachedPoints);
        }

        public void StoreCachedPointsInPath(Vector2Int start, Vector2Int destination, PathfinderCacheType cacheType, IEnumerable<PathNode> points)
        {
            if (ShouldRebuildCache)
            {
                ClearCaches();
                return;
            }

            _cachedPointsInPath.Add((start, destination, cacheType), points);
        }

        private void ClearCaches()
        {
            _cachedPointsInPath.Clear();
            _cachedPointsWithinReach.Clear();
            // Clearing the memo satisfies the manual rebuild flag; the dynamic dirty state is
            // cleared only in RebuildDirtyPointsInCache.
            _shouldRebuildCache = false;
        }

        /// <summary>
        /// IgnoreMapOccupation returns the static cache's array rather than this class's arrays;
        /// any other value falls back to the default array.
        /// </summary>
        public PathfinderCache GetCache(PathfinderCacheType type)
        {
            return type switch
            {
                PathfinderCacheType.IgnoreDestroyItems => _customPathfinderCache,
                PathfinderCacheType.IgnoreMapOccupation => _staticCache.PathfinderCache,
                _ => _defaultPathfinderCache
            };
        }
    }
}
