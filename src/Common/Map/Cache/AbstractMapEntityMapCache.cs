/*
 * Keeps a per-cell picture of map entities for pathfinding. The inherited float grid holds each
 * cell's entity cost, Mathf.Infinity when blocked, while three same-sized grids record the
 * occupying entity id, the owner of an interaction point, and whether the occupant is removed
 * after interaction. Subclasses implement AddMapEntity with the protected helpers, which write the
 * grids and mark touched cells dirty, and RemoveMapEntity scans the grids to undo one id.
 * Team-dependent cells go into _specialPositions, which GetForTeam answers from the entity itself.
 * SetMapSize or Reset must allocate the grids first.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Utilities.Collections;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    public abstract class AbstractMapEntityMapCache : MapPositionCacheItem<float>, IMapEntityMapCache, IResetableCache
    {
        protected IMapEntityProvider _mapEntityProvider;
    
        /// <summary>
        /// Marks a cell that has no entity; Reset fills the id and interaction grids with it.
        /// </summary>
        private const int NoEntityID = -1;

        private MapPositionCache<int> _idCache;
        private MapPositionCache<int> _interactionPointCache;
        private MapPositionCache<bool> _destroysAfterInteractionCache;

        private GridSet _dirtyPoints;

        /// <summary>
        /// Cells of entities whose location status is neither None nor BlocksNone, mapped to that
        /// entity's id.
        /// </summary>
        private Dictionary<Vector2Int, int> _specialPositions = new Dictionary<Vector2Int, int>();

        protected AbstractMapEntityMapCache(int mapWidth, int mapHeight) : base(mapWidth, mapHeight)
        {
            _dirtyPoints = new GridSet(new Vector2Int(mapWidth, mapHeight));
        }

        public override void SetMapSize(Vector2Int point)
        {
#pragma warning disable CS0253
            // Computed before base.SetMapSize runs, so it compares the requested size against the
            // size held before the call.
            var sizeDirty = point.x != Width || point.y != Height;
#pragma warning restore CS0253

            base.SetMapSize(point);

            // The grids are replaced only on a real size change; an unchanged size keeps their
            // contents and the dirty points.
            if (sizeDirty)
            {
                _idCache = new MapPositionCache<int>(point);
                _interactionPointCache = new MapPositionCache<int>(point);
                _destroysAfterInteractionCache = new MapPositionCache<bool>(point);

                GridSet.SetSize(ref _dirtyPoints, point);
            }
        }

        public float GetForTeam(Vector2Int position, int teamId)
        {
            // A special cell returns Infinity when the entity's location blocks this team and 0
            // otherwise. With no provider, no entity found or no location component, the stored
            // cell cost is used.
            if (_mapEntityProvider != null && _specialPositions.TryGetValue(position, out var entityId))
            {
                if (_mapEntityProvider.Get(entityId) is not { } entity || !entity.TryGetComponent<ILocationComponent>(out var locationComponent))
                {
                    return GetValue(position);
                }
            
                return locationComponent.IsBlockedFor(teamId) ? Mathf.Infinity : 0;
            }

            return GetValue(position);
        }

        public virtual void Reset()
        {
            Clear();

            var size = new Vector2Int(Width, Height);

            // Existing grids are reused only when they match Width by Height; otherwise new ones
            // are sized from MapSize.
            if (_idCache != null && _idCache.Size == size)
            {
                _idCache.Clear();
            }
            else
            {
                _idCache = new MapPositionCache<int>(MapSize);
            }

            if (_interactionPointCache != null && _interactionPointCache.Size == size)
            {
                _interactionPointCache.Clear();
            }
            else
            {
                _interactionPointCache = new MapPositionCache<int>(MapSize);
            }
            
            if (_destroysAfterInteractionCache != null && _destroysAfterInteractionCache.Size == size)
            {
                _destroysAfterInteractionCache.Clear();
            }
            else
            {
                _destroysAfterInteractionCache = new MapPositionCache<bool>(MapSize);
            }

            _specialPositions.Clear();
        
            // Every grid is refilled so each cell reads as empty (NoEntityID, false) before
            // entities are added again. Every cell is then marked dirty, so dependent caches
            // recompute the whole map.
            var count = _idCache.Count();
            for (int i = 0; i < count; i++)
            {
                _idCache.Set(i, NoEntityID);
                _interactionPointCache.Set(i, NoEntityID);
                _destroysAfterInteractionCache.Set(i, false);
            }
        
            for (int i = 0; i < count; i++)
            {
                _dirtyPoints.Add(_idCache.GetPoint(i));
            }
        }

        /// <summary>
        /// Writes the entity's blocking and interaction points; each map kind decides which
        /// entities it holds.
        /// </summary>
        public abstract void AddMapEntity(IMapEntity mapEntity);

        /// <summary>
        /// Scans every cell, so the cost grows with map area rather than entity size. Cells owned
        /// by the id get cost 0, lose their id, flag and special entry, and turn dirty; interaction
        /// cells are cleared here too, because the interaction helper writes the id grid as well.
        /// </summary>
        public void RemoveMapEntity(int mapEntityId)
        {
            for (int i = 0; i < _idCache.Count(); i++)
            {
                if (_idCache.Get(i) == mapEntityId)
                {
                    var point = _idCache.GetPoint(i);
                    SetValue(point, 0);

                    _idCache.Set(i, NoEntityID);
                    _destroysAfterInteractionCache.Set(i, false);
                    _specialPositions.Remove(point);
                    _dirtyPoints.Add(point);
                }
            }

            // This second pass covers the interaction grid; the point is looked up through
            // _idCache, which has the same size and indexing.
            for (int i = 0; i < _interactionPointCache.Count(); i++)
            {
                if (_interactionPointCache.Get(i) == mapEntityId)
                {
                    _interactionPointCache.Set(i, NoEntityID);
                    _dirtyPoints.Add(_idCache.GetPoint(i));
                }
            }
        }

        protected void AddMapEntityBlockingPoints(IMapEntity mapEntity)
        {
            if (!mapEntity.TryGetComponent<ILocationComponent>(out var locationComponent))
            {
                return;
            }
        
            // Statuses other than None and BlocksNone make blocking depend on the team, so those
            // cells go into _specialPositions for GetForTeam.
            var hasSpecialBlocking = locationComponent.GetStatus() != LocationComponentStatus.None && locationComponent.GetStatus() != LocationComponentStatus.BlocksNone;
                    
            // The destroy flag can only be true for map objects and artifacts.
            bool destroysAfterInteraction = (mapEntity.Category == MapEntityCategory.MapObject || mapEntity.Category == MapEntityCategory.Artifact) && mapEntity.DestroysAfterInteraction();
        
            // CalculatedBlockingPoints are map coordinates; off-map points are skipped, and every
            // kept point costs Infinity.
            foreach (var point in locationComponent.CalculatedBlockingPoints)
            {
                if (!IsWithinMap(point))
                {
                    continue;
                }

                _idCache.Set(point, mapEntity.Id);
                _destroysAfterInteractionCache.Set(point, destroysAfterInteraction);
                SetValue(point, Mathf.Infinity);
                _dirtyPoints.Add(point);

                if (hasSpecialBlocking)
                {
                    // Dictionary.Add throws if the cell is already registered as special.
                    _specialPositions.Add(point, mapEntity.Id);
                }
            }
        }
    
        protected void AddMapEntityBlockingPoints(IMapEntityState mapEntityState, LocationComponentOverridableData locationData)
        {
            var hasSpecialBlocking = locationData.Status != LocationComponentStatus.None && locationData.Status != LocationComponentStatus.BlocksNone;
            bool destroysAfterInteraction = false;
            if (mapEntityState.Category == MapEntityCategory.MapObject || mapEntityState.Category == MapEntityCategory.Artifact)
            {
                if (_mapEntityProvider != null)
                {
                    // Without a provider the flag stays false; with one, the entity is fetched by
                    // its id and used directly.
                    destroysAfterInteraction = _mapEntityProvider.Get(mapEntityState.Id).DestroysAfterInteraction();   
                }
            }
            
            for (var index = 0; index < locationData.LocalBlockingPoints.Length; index++)
            {
                var localPoint = locationData.LocalBlockingPoints[index];
                // Local offsets are added to the entity position, e.g. position (10,4) and offset
                // (1,0) give (11,4).
                var point = mapEntityState.Position + localPoint;
            
                if (!IsWithinMap(point))
                {
                    continue;
                }

                _idCache.Set(point, mapEntityState.Id);
                _destroysAfterInteractionCache.Set(point, destroysAfterInteraction);

                // Only blocking categories with status None get Infinity here; special statuses
                // leave the stored cost alone and rely on GetForTeam.
                if (mapEntityState.Category.IsBlocking() && locationData.Status == LocationComponentStatus.None)
                {
                    SetValue(point, Mathf.Infinity);
                }
            
                _dirtyPoints.Add(point);
            
                if (hasSpecialBlocking)
                {
                    _specialPositions.Add(point, mapEntityState.Id);
                }
            }
        }
    
        /// <summary>
        /// This raw-array variant records no special positions and always clears the destroy flag.
        /// </summary>
        protected void AddMapEntityBlockingPoints(Vector2Int[] blockingPoints, Vector2Int position, int entityId, MapEntityCategory category)
        {
            for (int i = 0; i < blockingPoints.Length; i++)
            {
                var localPoint = blockingPoints[i];
                var point = position + localPoint;
            
                if (!IsWithinMap(point))
                {
                    continue;
                }

                _idCache.Set(point, entityId);
                _destroysAfterInteractionCache.Set(point, false);

                if (category.IsBlocking())
                {
                    SetValue(point, Mathf.Infinity);
                }
            
                _dirtyPoints.Add(point);
            }
        }

        /// <summary>
        /// Interaction cells keep their travel cost. The id grid is written for every category, so
        /// HasAt and GetIdAt report these cells, but IsInteractionPoint reports them only for
        /// blocking categories.
        /// </summary>
        protected void AddMapEntityInteractionPoints(Vector2Int[] interactionPoints, Vector2Int position, int entityId, MapEntityCategory category)
        {
            for (int i = 0; i < interactionPoints.Length; i++)
            {
                var localPoint = interactionPoints[i];
                var point = position + localPoint;

                if (!IsWithinMap(point))
                {
                    continue;
                }

                if (category.IsBlocking())
                {
                    _interactionPointCache.Set(point, entityId);
                }

                _idCache.Set(point, entityId);

                _dirtyPoints.Add(point);
            }
        }

        public bool IsInteractionPoint(Vector2Int point)
        {
            return IsWithinMap(point) && _interactionPointCache.Get(point) != NoEntityID;
        }

        public Vector2Int[] GetInteractionPoints(int mapEntityId)
        {
            // Collects every grid index that holds the id and converts each one to a map point.
            return _interactionPointCache.GetIndicesOfValue(mapEntityId).Select(t => _interactionPointCache.GetPoint(t)).ToArray();
        }

        public bool HasAt(Vector2Int point)
        {
            return GetIdAt(point) != NoEntityID;
        }

        public bool DestroysAfterInteraction(Vector2Int point)
        {
            return IsWithinMap(point) && _destroysAfterInteractionCache.Get(point);
        }

        protected abstract Vector2Int MapSize { get; }

        public void GetDirtyPoints(List<Vector2Int> outPoints)
        {
            _dirtyPoints.FillList(outPoints);
        }

        public void SetPointAsDirty(Vector2Int point)
        {
            // Points are dropped while the dirty set has not been sized yet.
            if (_dirtyPoints.IsUninitialized())
            {
                return;
            }

            _dirtyPoints.Add(point);
        }

        public void SetPointsAsDirty(IEnumerable<Vector2Int> points)
        {
            foreach (var point in points)
            {
                SetPointAsDirty(point);
            }
        }

        public void ClearDirtyPoints()
        {
            _dirtyPoints.Clear();
            // Also resets the inherited dirty flag, which the IsDirty getter combines with the
            // dirty-point count.
            IsDirty = false;
        }

        public int GetIdAt(Vector2Int point)
        {
            if (!IsWithinMap(point))
            {
                return NoEntityID;
            }
        
            return _idCache.Get(point);
        }

        private bool IsWithinMap(Vector2Int point)
        {
            // Nothing counts as on the map until _idCache exists with a nonzero size; after that
            // the bounds come from MapSize.
            if ((_idCache == null) ||
                (_idCache.Size.x == 0 && _idCache.Size.y == 0))
            {
                return false;
            }
        
            return point.x >= 0 && point.x < MapSize.x && point.y >= 0 && point.y < MapSize.y;
        }

        /// <summary>
        /// The setter touches only the inherited flag, so the getter stays true while dirty points
        /// remain.
        /// </summary>
        public override bool IsDirty { get => _dirtyPoints.Count > 0 || base.IsDirty; set => base.IsDirty = value; }
    }
}
