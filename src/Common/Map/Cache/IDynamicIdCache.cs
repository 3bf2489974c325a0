/*
 * Grid of entity ids by int2 tile, obtained per team from the cache manager. Add places an id at
 * one tile or over an area of entries, Move relocates it, Remove drops it, and GetAt lists every
 * occupant of a tile with its cost. Changed tiles gather as dirty points until ClearDirtyPoints.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public interface IDynamicIdCache
    {
        int2 size { get; }

        void Add(int id, int2 position, DynamicIdCacheEntry[] area);
        void Add(int id, int2 position);
        bool Remove(int id);
        void Move(int id, int2 newPosition);
        DynamicIdCacheResult[] GetAt(int2 position);
        bool HasAt(int2 position);
        bool HasAt(Vector2Int position);
        void Clear();
        void Reset(bool cleanSlate);
        void Resize(int2 size);
        bool IsDirty { get; }
        IEnumerable<Vector2Int> GetDirtyPoints();
        void SetAsDirty(IEnumerable<Vector2Int> dirtyPoints);
        void ClearDirtyPoints();
        IEnumerable<int2> GetAllPointsForId(int id);
        float GetCost(int2 position);
    }
}
