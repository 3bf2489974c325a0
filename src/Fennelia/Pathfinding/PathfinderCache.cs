using System;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// One CachePoint per tile in row-major order (index = y * width + x). A default instance has
    /// no array and zero dimensions.
    /// </summary>
    public struct PathfinderCache : IDisposable
    {
        public CachePoint[] Array;
        public int2 Dimensions;

        public PathfinderCache(int width, int height)
        {
            Dimensions = new int2(width, height);
            Array = new CachePoint[Math.Max(0, width) * Math.Max(0, height)];
        }

        public bool Contains(int2 point) => point.x >= 0 && point.y >= 0 && point.x < Dimensions.x && point.y < Dimensions.y;

        public int IndexOf(int2 point) => point.y * Dimensions.x + point.x;

        /// <summary>
        /// Clears the tiles; owners replace a disposed cache with a new one.
        /// </summary>
        public void Dispose()
        {
            if (Array != null)
            {
                System.Array.Clear(Array, 0, Array.Length);
            }
        }
    }
}
