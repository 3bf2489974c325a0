/*
 * Lets a uniform Catmull-Rom spline be traversed evenly by length. The constructor samples each
 * segment at a fixed count of points and stores running chord lengths. Locate turns a 0..1
 * parameter into a distance, finds that distance in the table by binary search, and interpolates
 * between neighbouring samples to recover a segment and its local parameter. Evaluate and
 * GetDirection then feed that segment and parameter to the cubic or its derivative. End segments
 * reuse the end point as their missing neighbour.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A Catmull-Rom curve through points of any dimension, evaluated by arc length (t from 0 to 1).
    /// </summary>
    internal sealed class CatmullRomCurve
    {
        /// <summary>
        /// The outer list is copied, but each point array is kept by reference. Every point needs
        /// at least dimension entries; extra entries are ignored.
        /// </summary>
        private readonly float[][] _points;
        private readonly int _dimension;
        private readonly int _samplesPerSegment;
        // Cumulative length at each sample; sample k lies on segment k / samplesPerSegment.
        private readonly float[] _cumulative;

        public float Length { get; }

        public CatmullRomCurve(IList<float[]> points, int dimension, float resolution)
        {
            if (points == null || points.Count == 0)
            {
                throw new ArgumentException("A spline needs at least one point", nameof(points));
            }

            _dimension = dimension;
            _points = new float[points.Count][];
            for (int i = 0; i < points.Count; i++)
            {
                _points[i] = points[i];
            }

            // Resolution is rounded up to whole samples per segment, at least one: 2.3 gives 3, so
            // four points make three segments and a table of 10 entries.
            _samplesPerSegment = Math.Max(1, (int)Math.Ceiling(resolution));
            int segments = Math.Max(1, _points.Length - 1);
            _cumulative = new float[segments * _samplesPerSegment + 1];
            var previous = PointOnSegment(0, 0f);
            for (int k = 1; k < _cumulative.Length; k++)
            {
                // With 3 samples per segment, k = 3 maps to segment 0 at u = 1 and k = 4 to
                // segment 1 at u = 1/3, so each boundary sample closes the earlier segment.
                int segment = Math.Min((k - 1) / _samplesPerSegment, segments - 1);
                float u = (float)(k - segment * _samplesPerSegment) / _samplesPerSegment;
                var current = PointOnSegment(segment, u);
                _cumulative[k] = _cumulative[k - 1] + Distance(previous, current);
                previous = current;
            }

            // The sum of chords between samples, so it is never longer than the true arc length;
            // it is zero for a single point or for coincident points.
            Length = _cumulative[_cumulative.Length - 1];
        }

        public float[] Evaluate(float t)
        {
            Locate(t, out int segment, out float u);
            return PointOnSegment(segment, u);
        }

        /// <summary>Unit tangent at t; zero for a curve without length.</summary>
        public float[] GetDirection(float t)
        {
            Locate(t, out int segment, out float u);
            var tangent = TangentOnSegment(segment, u);
            float length = 0f;
            for (int i = 0; i < _dimension; i++)
            {
                length += tangent[i] * tangent[i];
            }

            length = (float)Math.Sqrt(length);
            if (length < 1e-6f)
            {
                return new float[_dimension];
            }

            for (int i = 0; i < _dimension; i++)
            {
                tangent[i] /= length;
            }

            return tangent;
        }

        private void Locate(float t, out int segment, out float u)
        {
            int segments = Math.Max(1, _points.Length - 1);
            // Without a usable length table, t maps straight onto the segment parameter: three
            // points with t = 0.75 give position 1.5, segment 1, u = 0.5.
            if (_points.Length == 1 || Length <= 0f)
            {
                float clamped = Math.Max(0f, Math.Min(1f, t));
                float position = clamped * segments;
                segment = Math.Min((int)position, segments - 1);
                u = position - segment;
                return;
            }

            float target = Math.Max(0f, Math.Min(1f, t)) * Length;
            // An exact hit returns its index; otherwise the complement gives the first entry
            // larger than the target.
            int index = Array.BinarySearch(_cumulative, target);
            if (index < 0)
            {
                index = ~index;
            }

            index = Math.Max(1, Math.Min(index, _cumulative.Length - 1));
            float start = _cumulative[index - 1];
            float span = _cumulative[index] - start;
            // Example with 3 samples per segment and table 0, 1, 2, 3: target 2.5 gives index 3,
            // fraction 0.5, sample 2.5, segment 0 and u of about 0.83.
            float fraction = span > 0f ? (target - start) / span : 0f;
            float sample = index - 1 + fraction;
            // The clamp keeps t = 1 on the last segment at u = 1 instead of past it.
            segment = Math.Min((int)(sample / _samplesPerSegment), segments - 1);
            u = (sample - segment * _samplesPerSegment) / _samplesPerSegment;
        }

        private float[] PointOnSegment(int segment, float u)
        {
            GetControlPoints(segment, out var p0, out var p1, out var p2, out var p3);
            float u2 = u * u;
            float u3 = u2 * u;
            var result = new float[_dimension];
            for (int i = 0; i < _dimension; i++)
            {
                // Evaluates to p1 at u = 0 and to p2 at u = 1.
                result[i] = 0.5f * (2f * p1[i]
                                    + (-p0[i] + p2[i]) * u
                                    + (2f * p0[i] - 5f * p1[i] + 4f * p2[i] - p3[i]) * u2
                                    + (-p0[i] + 3f * p1[i] - 3f * p2[i] + p3[i]) * u3);
            }

            return result;
        }

        private float[] TangentOnSegment(int segment, float u)
        {
            GetControlPoints(segment, out var p0, out var p1, out var p2, out var p3);
            float u2 = u * u;
            var result = new float[_dimension];
            for (int i = 0; i < _dimension; i++)
            {
                // The derivative of the cubic with respect to u, not length; at u = 0 it is half
                // of p2 minus p0.
                result[i] = 0.5f * ((-p0[i] + p2[i])
                                    + 2f * (2f * p0[i] - 5f * p1[i] + 4f * p2[i] - p3[i]) * u
                                    + 3f * (-p0[i] + 3f * p1[i] - 3f * p2[i] + p3[i]) * u2);
            }

            return result;
        }

        private void GetControlPoints(int segment, out float[] p0, out float[] p1, out float[] p2, out float[] p3)
        {
            int last = _points.Length - 1;
            // The Min calls let a single-point curve use that point for both p1 and p2.
            p1 = _points[Math.Min(segment, last)];
            p2 = _points[Math.Min(segment + 1, last)];
            p0 = segment > 0 ? _points[segment - 1] : p1;
            p3 = segment + 2 <= last ? _points[segment + 2] : p2;
        }

        private float Distance(float[] a, float[] b)
        {
            float sum = 0f;
            for (int i = 0; i < _dimension; i++)
            {
                float d = b[i] - a[i];
                sum += d * d;
            }

            return (float)Math.Sqrt(sum);
        }
    }
}
