using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A smooth curve through the given float4 points, evaluated by arc length (t from 0 to 1).
    /// </summary>
    public struct CatmullRomSpline4D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline4D(IEnumerable<float4> points, float resolution)
        {
            var values = new List<float[]>();
            foreach (var p in points)
            {
                values.Add(new[] { p.x, p.y, p.z, p.w });
            }

            _curve = new CatmullRomCurve(values, 4, resolution);
        }

        public float4 Evaluate(float t)
        {
            if (_curve == null)
            {
                return default;
            }

            var v = _curve.Evaluate(t);
            return new float4(v[0], v[1], v[2], v[3]);
        }
    }
}
