/*
 * Holds inspector settings and pooled buffers for drawing gamepad navigation between 2D points
 * with line renderers, plus static angle-geometry helpers. Start creates a parent object for
 * spawned line copies, a GamepadNavigatePoints built from the number of child transforms, and a
 * material property block. TryPickPoint chooses the next point for a stick direction. The segment
 * helpers test and trim angular ranges stored as (start, end) float2 values. MaintainSize grows or
 * shrinks the pooled lists with create and remove callbacks.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Test
{
    public class VisualizeGamepadNavigatePoint : MonoBehaviour
    {
        [Serializable]
        public struct ColorData
        {
            public float hueScale;
            public float hueOffset;
            public float saturation;
            public float value;
        }

        public int index = -1;
        public float angle = 30f;
        public float depthOffset = 0.2f;
        public float dbgRadius = 1f;
        public bool visualizeSegmenets;
        public bool visualizeInput;
        public bool colorFoundPoint;
        public ColorData colors;
        public float minSize = 0.4f;

        public float2 selfPos;
        public LineRenderer lineCopy;

        public List<float2> points;
        public List<GamepadNavigatePoints.Rect> pointRects;

        public List<float3> overrideAngs;
        public List<float2> angSegments;

        public List<LineRenderer> lineSegments;
        List<int> childIndex;
        List<int> lineDepth;
        List<Color> lineColors;
        List<int> sortedIndex;

        GamepadNavigatePoints _gamepadNavigatePoints;       
        MaterialPropertyBlock propBlock;
        
        Transform lineParent;

        private void Start()
        {
            lineParent = new GameObject("_LineParents").transform;
            childIndex ??= new List<int>();
            _gamepadNavigatePoints = new GamepadNavigatePoints(default(LinearRepeatSettings), transform.childCount * 2, 30);
            propBlock = new MaterialPropertyBlock();
        }

        private void Update()
        {
            throw new Exception("TODO: This code had to be commented out when we removed rewired");
        }

        /// <summary>
        /// Returns the index of the nearest point, other than the selected one, whose offset from
        /// the origin lies within ±halfAngle of the input direction, or -1 when none does. The
        /// origin is points[selected] when selected is a valid index, otherwise pos.
        /// </summary>
        private static int TryPickPoint(List<float2> points, int selected, float halfAngle, float2 input, float2 pos)
        {
            var countPoints = points.Count;
            if (0 <= selected && selected < points.Count)
            {
                pos = points[selected];
            }
            var result = -1;
            var closest = float.PositiveInfinity;
            for (var i = 0; i < countPoints; i++)
            {
                if (i != selected)
                {
                    var point = points[i] - pos;
                    // A negative dot product means the point lies behind the input direction, so
                    // it is skipped before the cone test.
                    if (math.dot(point, input) < 0) continue;

                    // Rotating the offset both ways gives the two cone edges. The signed angles
                    // from each edge to the input are sorted so x <= y, and the input is inside
                    // the cone exactly when they bracket zero (one angle <= 0, the other >= 0).
                    var segment1 = point.RotateBy(-halfAngle);
                    var segment2 = point.RotateBy(halfAngle);
                    var segment = new float2(Vector2.SignedAngle(segment1, input), Vector2.SignedAngle(segment2, input));
                    segment = math.select(segment.yx, segment.xy, segment.x < segment.y);
                    if (segment.x <= 0 && 0 <= segment.y)
                    {
                        var len = math.length(point);
                        // Strict less-than keeps the lower index when two candidates are equally
                        // far.
                        if (len < closest)
                        {
                            result = i;
                            closest = len;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns each segment's endpoint angles into unit vectors. dirtyAdvantage holds when the
        /// two segments' midpoint directions lie within 90 degrees of each other (dot &gt; 0). The
        /// intersectX and intersectY flags are set when the endpoint boxes are strictly separated
        /// on that axis, in either order. Containment on one axis clears the other axis's flag. The
        /// result is true only when neither flag is set and the midpoints face the same way.
        /// </summary>
        private static bool IntersectAngles(float2 a, float2 b)
        {
            var elipseARange = new float2(new float2(math.cos(a.x), math.sin(a.x)));
            var elipseATange = new float2(new float2(math.cos(a.y), math.sin(a.y)));
            var elipseBRange = new float2(new float2(math.cos(b.x), math.sin(b.x)));
            var elipseBTange = new float2(new float2(math.cos(b.y), math.sin(b.y)));
            var cicleADirection = math.lerp(elipseARange, elipseATange, 0.5f);
            var cicleBDirection = math.lerp(elipseBRange, elipseBTange, 0.5f);
            var dirtyAdvantage = math.dot(cicleADirection, cicleBDirection) > 0;
            var minX = math.min(elipseARange, elipseATange);
            var maxX = math.max(elipseARange, elipseATange);
            var minY = math.min(elipseBRange, elipseBTange);
            var maxY = math.max(elipseBRange, elipseBTange);

            var intersectX = minX.x < maxX.x && maxX.x < minY.x && minY.x < maxY.x;
            intersectX |= minY.x < maxY.x && maxY.x < minX.x && minX.x < maxX.x;
            var intersectY = minX.y < maxX.y && maxX.y < minY.y && minY.y < maxY.y;
            intersectY |= minY.y < maxY.y && maxY.y < minX.y && minX.y < maxX.y;
            if (minX.x < minY.x && maxY.x < maxX.x || minY.x < minX.x && maxX.x < maxY.x) intersectY = false;
            if (minX.y < minY.y && maxY.y < maxX.y || minY.y < minX.y && maxX.y < maxY.y) intersectX = false;
            return !intersectX && !intersectY && dirtyAdvantage;
        }

        private LineRenderer CreateLineRenderer()
        {
            return Instantiate(lineCopy, lineParent);
        }

        /// <summary>
        /// Distance between a and b on a range that wraps around; the order of range endpoints does
        /// not matter. Example: range (0,360), a=10, b=350 gives a direct distance of 340 and a
        /// wrap distance of (10-0)+(360-350)=20, so 20 is returned.
        /// </summary>
        private static float ModuloDistance(float2 range, float a, float b)
        {
            var inv = range.x < range.y;
            var against = a < b;
            var min = inv ? range.x : range.y;
            var max = inv ? range.y : range.x;
            var dir1 = against ? a : b;
            var dir2 = against ? b : a;
            var directDistance = math.abs(dir1 - dir2);
            var wrapDistance = math.abs(dir1 - min) + math.abs(max - dir2);
            return math.min(directDistance, wrapDistance);
        }

        /// <summary>
        /// Cuts remove out of segment. Segments crossing the ±π seam are returned unchanged. Full
        /// coverage returns (0,0), a covered start moves to remove.y, and a covered end moves to
        /// remove.x. Example: segment (0.2,1.0) with remove (0.5,1.5) gives (0.2,0.5).
        /// </summary>
        private static float2 RemoveIntersectionFrom(float2 segment, float2 remove)
        {
            var kind = CheckAngleSegCrosses(segment);
            var kind2 = CheckAngleSegCrosses(remove);
            if (kind == CrossKind.Pi && kind2 == CrossKind.Zero ||
                kind == CrossKind.Zero && kind2 == CrossKind.Pi) return segment;
            if (kind == CrossKind.Pi || kind2 == CrossKind.Pi) return segment;
            if (remove.x <= segment.x && segment.y <= remove.y) return (float2)0;
            else if (remove.x <= segment.x && segment.x <= remove.y) segment.x = remove.y;
            else if (remove.x <= segment.y && segment.y <= remove.y) segment.y = remove.x;
            return segment;
        }

        private enum CrossKind
        {
            None,
            Zero,
            Pi,
        }

        /// <summary>
        /// Endpoints with the same sign cross nothing. Otherwise a span of at least π means the
        /// segment wraps across the ±π seam, and a shorter one crosses zero. Examples: (-0.3,0.4)
        /// spans 0.7, so Zero; (-3,3) spans 6, so Pi. Because math.sign(0) is 0, an endpoint
        /// exactly at 0 counts as a sign change.
        /// </summary>
        private static CrossKind CheckAngleSegCrosses(float2 segment)
        {
            if (math.sign(segment.x) == math.sign(segment.y)) return CrossKind.None;
            return math.abs(segment.x - segment.y) >= math.PI ? CrossKind.Pi : CrossKind.Zero;
        }

        /// <summary>
        /// The list is passed by ref so a null list can be replaced. Missing entries are filled
        /// from onCreate or with default, and unless dontDecrease is set, extras are removed from
        /// the end with onRemove called on each. Example: Count 5 and size 3 removes index 4, then
        /// index 3.
        /// </summary>
        private static void MaintainSize<T>(ref List<T> list, int size, Func<T> onCreate = null, Action<T> onRemove = null, bool dontDecrease = false)
        {
            list ??= new List<T>();
            for (var i = list.Count; i < size; i++) list.Add(onCreate == null ? default : onCreate());
            if (dontDecrease) return;
            for (var i = list.Count - 1; i >= size; i--)
            {
                onRemove?.Invoke(list[i]);
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
