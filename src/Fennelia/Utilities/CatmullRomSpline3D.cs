/*
 * Wraps CatmullRomCurve for three-component points: the constructor copies each float3 into a
 * three-element array with dimension 3, and every query turns the curve's array result back into a
 * float3.
 */
using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A smooth curve through the given float3 points, evaluated by arc length (t from 0 to 1).
    /// </summary>
    public struct CatmullRomSpline3D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline3D(IEnumerable<float3> points, float resolution)
        {
            var values = new List<float[]>();
            foreach (var p in points)
            {
                values.Add(new[] { p.x, p.y, p.z });
            }

            _curve = new CatmullRomCurve(values, 3, resolution);
        }

        /// <summary>
        /// A default-initialised struct has a null curve, so IsCreated is false and length,
        /// Evaluate and GetDirection return zero values.
        /// </summary>
        public bool IsCreated => _curve != null;

        public float length => _curve != null ? _curve.Length : 0f;

        public float3 Evaluate(float t)
        {
            if (_curve == null)
            {
                return default;
            }

            // Reads the first three entries, matching the dimension passed at construction.
            var v = _curve.Evaluate(t);
            return new float3(v[0], v[1], v[2]);
        }

        /// <summary>Unit direction of travel at t.</summary>
        public float3 GetDirection(float t)
        {
            if (_curve == null)
            {
                return default;
            }

            var v = _curve.GetDirection(t);
            return new float3(v[0], v[1], v[2]);
        }
    }
}
