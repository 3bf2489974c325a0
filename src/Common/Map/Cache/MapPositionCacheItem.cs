using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    /// <summary>
    /// Holds one value per tile in row-major order (index = y * Width + x). Reading or writing a
    /// tile outside the grid throws, so a caller that forgot to resize is caught at once.
    /// </summary>
    public class MapPositionCacheItem<T> : IMapPositionCacheItem<T>
    {
        private T[] _values;
        private int _width;
        private int _height;

        public MapPositionCacheItem(int width, int height)
        {
            _width = Math.Max(0, width);
            _height = Math.Max(0, height);
            _values = new T[_width * _height];
        }

        public int Width => _width;
        public int Height => _height;

        public virtual bool IsDirty { get; set; }

        public T GetValue(Vector2Int point)
        {
            return _values[GetIndex(point)];
        }

        /// <summary>
        /// Raises the dirty flag only when the stored value actually changes.
        /// </summary>
        public void SetValue(Vector2Int point, T value)
        {
            var index = GetIndex(point);
            if (EqualityComparer<T>.Default.Equals(_values[index], value))
            {
                return;
            }

            _values[index] = value;
            IsDirty = true;
        }

        /// <summary>
        /// Keeps the values when the size is unchanged; otherwise the grid is rebuilt empty and
        /// marked dirty.
        /// </summary>
        public virtual void SetMapSize(Vector2Int size)
        {
            var width = Math.Max(0, size.x);
            var height = Math.Max(0, size.y);
            if (width == _width && height == _height)
            {
                return;
            }

            _width = width;
            _height = height;
            _values = new T[_width * _height];
            IsDirty = true;
        }

        /// <summary>
        /// Sets every tile back to the default value of T.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_values, 0, _values.Length);
            IsDirty = true;
        }

        private int GetIndex(Vector2Int point)
        {
            if (point.x < 0 || point.y < 0 || point.x >= _width || point.y >= _height)
            {
                throw new ArgumentOutOfRangeException(nameof(point), $"Point {point} is outside the {_width}x{_height} map cache.");
            }

            return point.y * _width + point.x;
        }
    }
}
