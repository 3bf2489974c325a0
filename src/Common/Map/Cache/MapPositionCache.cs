using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    /// <summary>
    /// The per-tile layers of a map sized together: resizing or clearing the cache acts on every
    /// layer.
    /// </summary>
    public class MapPositionCache : IMapPositionCache
    {
        private readonly MapPositionCacheItem<float> _travelCost;

        public MapPositionCache(int width, int height)
        {
            _travelCost = new MapPositionCacheItem<float>(width, height);
        }

        public IMapPositionCacheItem<float> TravelCost => _travelCost;

        public virtual void SetMapSize(Vector2Int size)
        {
            _travelCost.SetMapSize(size);
        }

        public void Clear()
        {
            _travelCost.Clear();
        }
    }
}
