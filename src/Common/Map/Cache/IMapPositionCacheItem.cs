using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    /// <summary>
    /// One value of type T per tile of the map, with a dirty flag that is raised whenever the
    /// stored values change and lowered by the owner once dependants have caught up.
    /// </summary>
    public interface IMapPositionCacheItem<T>
    {
        bool IsDirty { get; set; }
        T GetValue(Vector2Int point);
        void SetValue(Vector2Int point, T value);
        /// <summary>
        /// Resizes the grid; a real size change drops every stored value.
        /// </summary>
        void SetMapSize(Vector2Int size);
    }
}
