using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.UVX
{
    /// <summary>
    /// Layouts place regions in UV space, where 0 and 1 are the two sides of the map; these convert
    /// between UV and tiles of a square map.
    /// </summary>
    public static class LayoutSpace
    {
        public static int2 ToTile(float2 uv, int size)
        {
            var x = (int)Math.Round(uv.x * (size - 1));
            var y = (int)Math.Round(uv.y * (size - 1));
            return new int2(Math.Max(0, Math.Min(size - 1, x)), Math.Max(0, Math.Min(size - 1, y)));
        }

        public static float2 ToUV(int2 tile, int size)
        {
            var span = Math.Max(1, size - 1);
            return new float2((float)tile.x / span, (float)tile.y / span);
        }
    }
}
