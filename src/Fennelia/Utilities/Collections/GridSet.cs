using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Utilities.Collections
{
    /// <summary>
    /// A set of tile positions on a grid of fixed size, listed in the order they were first added.
    /// </summary>
    public class GridSet
    {
        private readonly Vector2Int _size;
        private readonly bool[] _contains;
        private readonly List<Vector2Int> _points = new List<Vector2Int>();

        public GridSet(Vector2Int size)
        {
            _size = size;
            _contains = new bool[System.Math.Max(0, size.x) * System.Math.Max(0, size.y)];
        }

        public int Count => _points.Count;

        /// <summary>Replaces the set with an empty one of the new size, unless it already has that size.</summary>
        public static void SetSize(ref GridSet set, Vector2Int size)
        {
            if (set == null || set._size.x != size.x || set._size.y != size.y)
            {
                set = new GridSet(size);
            }
        }

        public bool IsUninitialized() => _contains.Length == 0;

        /// <summary>Adds the position; returns false when it was already in the set or is outside the grid.</summary>
        public bool Add(Vector2Int point)
        {
            if (point.x < 0 || point.y < 0 || point.x >= _size.x || point.y >= _size.y)
            {
                return false;
            }

            int index = point.y * _size.x + point.x;
            if (_contains[index])
            {
                return false;
            }

            _contains[index] = true;
            _points.Add(point);
            return true;
        }

        public void Clear()
        {
            foreach (var point in _points)
            {
                _contains[point.y * _size.x + point.x] = false;
            }

            _points.Clear();
        }

        /// <summary>Appends the positions to the list, in the order they were added.</summary>
        public void FillList(List<Vector2Int> list)
        {
            list.AddRange(_points);
        }
    }
}
