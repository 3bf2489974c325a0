/*
 * Tracks which ids occupy which map cells, so a caller can ask per cell who is there and what
 * extra travel cost they add. Add registers an id with a footprint of offsets around a main
 * position and writes the id, type and cost into each covered cell. Remove undoes exactly the
 * cells recorded at Add time, and Move is Remove followed by Add with the stored footprint. Every
 * cell touched by these calls, or rebuilt by Clear, goes into a dirty set that readers drain
 * through GetDirtyPoints and ClearDirtyPoints. Resize must run before Add, because Add does
 * nothing while the size is zero.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    public class AbstractDynamicIdCache : IDynamicIdCache
    {
        private int2 _size;

        /// <summary>
        /// True when no id is registered; GetAt and HasAt use it to skip the cell lookup entirely.
        /// </summary>
        private bool IsEmpty => _registerPosts.Count == 0;

        private HashSet<Vector2Int> _dirtyPoints = new HashSet<Vector2Int>();
        private Dictionary<int, RegisterPost> _registerPosts = new Dictionary<int, RegisterPost>();
        private MapPositionCache<Entry> _entryCache;

        public void Clear()
        {
            // The grid is rebuilt only when it is missing or its size no longer matches _size;
            // fresh entries make every cell dirty, and all registrations are dropped without
            // per-cell removal.
            if (_entryCache == null || (_entryCache.Size != _size.ToVector2Int()))
            {
                _entryCache = new MapPositionCache<Entry>(_size.ToVector2Int());
                for (int i = 0; i < _entryCache.Count(); i++)
                {
                    _entryCache.Set(i, new Entry());
                    _dirtyPoints.Add(_entryCache.GetPoint(i));
                }

                _registerPosts.Clear();
            }
            else
            {
                // At the same size, each id is removed so its cells are emptied and marked dirty;
                // ToList copies the keys because Remove changes the dictionary during the loop.
                foreach (int id in _registerPosts.Keys.ToList())
                {
                    Remove(id);
                }
            }
        }

        public virtual void Reset(bool cleanSlate) { }

        /// <summary>
        /// Setting _size before Clear makes Clear see the size mismatch and allocate a grid of the
        /// new size.
        /// </summary>
        public void Resize(int2 mapSize)
        {
            _size = mapSize;
            Clear();
        }

        public bool IsDirty => _dirtyPoints.Count > 0;
        

        /// <summary>
        /// Per-cell occupant lists kept in parallel: index i of Ids, Types and TravelCosts
        /// describes the same occupant, and Remove deletes the same index from all three.
        /// </summary>
        private class Entry
        {
            public bool IsOccupied => Ids.Count > 0;

            public List<int> Ids = new List<int>();
            public List<byte> Types = new List<byte>();
            public List<float> TravelCosts = new List<float>();
        }

        /// <summary>
        /// Registration record per id; Positions holds only the cells Add actually wrote, and Area
        /// keeps the footprint so Move can place it again.
        /// </summary>
        private struct RegisterPost
        {
            public int2 MainPosition;
            public List<int2> Positions;
            public DynamicIdCacheEntry[] Area;
        }

        public IEnumerable<Vector2Int> GetDirtyPoints()
        {
            return _dirtyPoints;
        }

        public void SetAsDirty(IEnumerable<Vector2Int> dirtyPoints)
        {
            _dirtyPoints.AddRange(dirtyPoints);
        }

        public void ClearDirtyPoints()
        {
            _dirtyPoints.Clear();
        }

        /// <summary>
        /// Sums the costs of all occupants at the cell, e.g. costs 1.5 and 2 give 3.5; off-map or
        /// empty cells give 0 because GetAt returns an empty array for them.
        /// </summary>
        public float GetCost(int2 position)
        {
            float cost = 0;
            var results = GetAt(position);
            foreach (var result in results)
            {
                cost += result.travelCost;
            }

            return cost;
        }

        public IEnumerable<int2> GetAllPointsForId(int id)
        {
            if (_registerPosts.TryGetValue(id, out var registerPost))
            {
                return registerPost.Positions;
            }

            return System.Array.Empty<int2>();
        }

        public int2 size => _size;

        public void Add(int id, int2 position, DynamicIdCacheEntry[] area)
        {
            // An unsized cache silently ignores registrations.
            if (math.all(_size == int2.zero))
            {
                return;
            }

            // A duplicate id throws; Move or Remove must be used to change an existing
            // registration.
            if (_registerPosts.ContainsKey(id))
            {
                throw new System.Exception($"Trying to add an object with id {id} when one already exists");
            }

            var ipos = position.ToVector2Int();

            RegisterPost registerPost = new RegisterPost
            {
                MainPosition = position,
                Area = area
            };
            List<int2> positions = new List<int2>();

            foreach (var entry in area)
            {
                // Footprint offsets are relative to the main position, e.g. position (5,5) with
                // offset (-1,0) covers (4,5).
                var pos = position + entry.position;

                var posv = pos.ToVector2Int();
                if (!IsWithinMap(posv))
                {
                    continue;
                }

                // Subclasses can reject a cell based on the main position and the target cell; the
                // base accepts every cell.
                if (!IsTraversable(ipos, posv))
                {
                    continue;
                }

                positions.Add(pos);
                _dirtyPoints.Add(posv);

                // There is no null check here; Clear filled every cell with an Entry.
                var e = _entryCache.Get(posv);
                {
                    e.Ids.Add(id);
                    e.Types.Add(entry.type);
                    e.TravelCosts.Add(entry.travelCost);
                }
            }

            registerPost.Positions = positions;
            _registerPosts.Add(id, registerPost);
        }

        public virtual bool IsTraversable(Vector2Int source, Vector2Int destination)
        {
            return true;
        }

        public virtual void Add(int id, int2 position)
        {
            throw new System.NotImplementedException();
        }

        public bool Remove(int id)
        {
            if (!_registerPosts.ContainsKey(id))
            {
                return false;
            }

            // The record is read before the dictionary entry is removed, because its Positions are
            // needed afterwards.
            var registerPost = _registerPosts[id];

            _registerPosts.Remove(id);
            foreach (var position in registerPost.Positions)
            {
                var ipos = position.ToVector2Int();
                
                _dirtyPoints.Add(ipos);

                var e = _entryCache.Get(ipos);
                {
                    // Only the first occurrence of the id in the cell is removed.
                    var index = e.Ids.IndexOf(id);
                    if (index != -1)
                    {
                        e.Ids.RemoveAt(index);
                        e.Types.RemoveAt(index);
                        e.TravelCosts.RemoveAt(index);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// An unknown id goes to the two-argument Add, which in this class throws
        /// NotImplementedException unless a subclass overrides it. A known id keeps its stored Area
        /// and is placed at the new position, and both the old and the new cells are marked dirty.
        /// </summary>
        public void Move(int id, int2 newPosition)
        {
            if (!_registerPosts.ContainsKey(id))
            {
                Add(id, newPosition);
                return;
            }

            // The record is fetched before Remove, which deletes the record that holds Area.
            RegisterPost registerPost = _registerPosts[id];

            Remove(id);
            Add(id, newPosition, registerPost.Area);
        }

        private bool IsWithinMap(Vector2Int point)
        {
            return point.x >= 0 && point.x < _size.x && point.y >= 0 && point.y < _size.y;
        }

        /// <summary>
        /// Builds a new array on every call, with one element per occupant of the cell, after the
        /// bounds and emptiness checks.
        /// </summary>
        public DynamicIdCacheResult[] GetAt(int2 position)
        {
            if (position.x < 0 || position.x >= _size.x)
            {
                return System.Array.Empty<DynamicIdCacheResult>();
            }

            if (position.y < 0 || position.y >= _size.y)
            {
                return System.Array.Empty<DynamicIdCacheResult>();
            }

            if (IsEmpty)
            {
                return System.Array.Empty<DynamicIdCacheResult>();
            }

            var entry = _entryCache.Get(position.ToVector2Int());

            DynamicIdCacheResult[] res = new DynamicIdCacheResult[entry.Ids.Count];

            for (int i = 0; i < res.Length; i++)
            {
                res[i] = new DynamicIdCacheResult()
                {
                    id = entry.Ids[i],
                    type = entry.Types[i],
                    travelCost = entry.TravelCosts[i],
                };
            }

            return res;
        }

        public bool HasAt(int2 position)
        {
            return HasAt(position.ToVector2Int());
        }

        /// <summary>
        /// Checks emptiness first and then bounds, so off-map queries and queries on an empty cache
        /// never touch the grid.
        /// </summary>
        public bool HasAt(Vector2Int position)
        {
            if (IsEmpty)
            {
                return false;
            }

            if (position.x < 0 || position.x >= _size.x)
            {
                return false;
            }

            if (position.y < 0 || position.y >= _size.y)
            {
                return false;
            }

            return _entryCache.Get(position).IsOccupied;
        }
    }
}
