/*
 * Keeps one value of T per map cell in a flat row-major array sized width times height. Points and
 * indices convert through GetIndex and GetPoint, and Clear resets every cell to T's default.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
    public class MapPositionCache<T>
    {
        public Vector2Int Size
        {
            get { return _mapSize; }
        }

        private T[] _values;
        private Vector2Int _mapSize;

        public MapPositionCache(Vector2Int mapSize)
        {
            _mapSize = mapSize;
            _values = new T[_mapSize.x * _mapSize.y];
        }

        public void Set(Vector2Int point, T value)
        {
            Set(GetIndex(point), value);
        }

        public void Set(int index, T value)
        {
            _values[index] = value;
        }

        public IEnumerable<int> GetIndicesOfValue(T value)
        {
            return _values.FindAllIndicesOf(value);
        }

        public T Get(Vector2Int point)
        {
            return Get(GetIndex(point));
        }

        public T Get(int index)
        {
            return _values[index];
        }

        public bool Contains(T value)
        {
            return _values.Contains(value);
        }

        public void Clear()
        {
            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = default;
            }
        }

        /// <summary>
        /// Returns the number of cells, not the number of non-default values.
        /// </summary>
        public int Count()
        {
            return _values.Length;
        }

        public int GetIndex(Vector2Int point)
        {
            // No bounds check. An x outside the width spills into another row: with width 10,
            // point (12, 0) gives index 12, the same cell as (2, 1).
            return point.y * _mapSize.x + point.x;
        }
        
        public Vector2Int GetPoint(int index)
        {
            var x = index % _mapSize.x;
            // Inverse of GetIndex: with width 10, index 23 gives x = 3 and y = 2.
            var y = Mathf.FloorToInt((float)index / _mapSize.x);
            return new Vector2Int(x, y);
        }
    }
}
