using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.Grid.GridShape
{
    /// <summary>
    /// Circles and lines over a grid. A circle on a hex grid holds the hexes within the radius in
    /// steps; on a square grid it holds the tiles whose centres lie within the radius.
    /// </summary>
    public static class Shapes
    {
        public static bool IsInCircle(Translator translator, int2 center, int2 point, float radius)
        {
            if (translator.IsHex)
            {
                return translator.Distance(center, point) <= (int)Math.Floor(radius);
            }

            var dx = point.x - center.x;
            var dy = point.y - center.y;
            return dx * dx + dy * dy <= radius * radius;
        }

        /// <summary>
        /// The tiles of the circle, row by row, whether or not they lie on the map.
        /// </summary>
        public static IEnumerable<int2> Circle(Translator translator, int2 center, float radius)
        {
            var r = (int)Math.Floor(radius);
            if (r < 0)
            {
                yield break;
            }

            for (var y = center.y - r; y <= center.y + r; y++)
            {
                for (var x = center.x - r - 1; x <= center.x + r + 1; x++)
                {
                    var point = new int2(x, y);
                    if (IsInCircle(translator, center, point, radius))
                    {
                        yield return point;
                    }
                }
            }
        }

        /// <summary>
        /// The tiles under the straight line between the two tile centres, sampled once per step of
        /// grid distance, both ends included and without repeats.
        /// </summary>
        public static List<int2> Line(Translator translator, int2 start, int2 end)
        {
            var steps = translator.Distance(start, end);
            var result = new List<int2>(steps + 1) { start };
            if (steps == 0)
            {
                return result;
            }

            var a = translator.PointToWorld(new float2(start.x, start.y), 0f);
            var b = translator.PointToWorld(new float2(end.x, end.y), 0f);
            for (var i = 1; i < steps; i++)
            {
                var t = (float)i / steps;
                // A tiny nudge keeps samples off the exact border between two tiles.
                var sample = new float3(a.x + (b.x - a.x) * t + 1e-4f, 0f, a.z + (b.z - a.z) * t + 1e-4f);
                var point = translator.WorldToPoint(sample);
                if (!point.Equals(result[result.Count - 1]))
                {
                    result.Add(point);
                }
            }

            if (!end.Equals(result[result.Count - 1]))
            {
                result.Add(end);
            }

            return result;
        }
    }
}
