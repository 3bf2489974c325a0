using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A smooth curve through the given float2 points, evaluated by arc length (t from 0 to 1).
    /// </summary>
    public struct CatmullRomSpline2D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline2D(IEnumerable<float2> points, float resolution)
        {
            var values = new List<float[]>();
            foreach (var p in points)
            {
                values.Add(new[] { p.x, p.y });
            }

            _curve = new CatmullRomCurve(values, 2, resolution);
        }

        public float2 Evaluate(float t)
        {
            if (_curve == null)
            {
                return default;
            }

            var v = _curve.Evaluate(t);
            return new float2(v[0], v[1]);
        }
    }
}
