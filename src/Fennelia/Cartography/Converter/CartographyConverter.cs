/*
 * Converts between grid points and world positions for the map a provider holds. It also raycasts
 * onto the terrain, lists points in shapes and neighbours, and limits them to an optional area of
 * interest. A Translator is built on every access from the translator type, the provider's current
 * size and the elevation step. Offset is added to points going to world space and subtracted
 * coming back. Copy reuses the settings over another provider.
 */
using System;
using System.Collections.Generic;
using Fennelia.Grid;
using Fennelia.Grid.GridShape;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography.Converter
{
    /// <summary>
    /// Grid and world math over the map a cartography provider holds.
    /// </summary>
    public class CartographyConverter : ICartographyConverter
    {
        /// <summary>
        /// World height per elevation level; the highest byte elevation, 255, gives 127.5.
        /// </summary>
        public const float DefaultElevationStep = 0.5f;

        /// <summary>
        /// Distance a terrain raycast advances per sample.
        /// </summary>
        private const float RaycastStep = 0.05f;

        /// <summary>
        /// Not readonly so that Dispose can release it.
        /// </summary>
        private ICartographyProvider _provider;
        private readonly TranslatorType _type;
        private readonly int _chunkSize;
        /// <summary>
        /// Null means the whole map counts; when set, its max edges are exclusive.
        /// </summary>
        private RectInt? _areaOfInterest;

        public CartographyConverter(ICartographyProvider provider, TranslatorType type, int chunkSize)
        {
            _provider = provider;
            _type = type;
            _chunkSize = chunkSize;
        }

        /// <summary>
        /// A new struct on each access; callers that use it repeatedly take a local copy, as
        /// NeighbouringPoints does.
        /// </summary>
        public Translator Translator => new Translator
        {
            type = _type,
            size = WorldSize,
            elevationStep = ElevationStep
        };

        public int2 WorldSize => new int2(_provider.Width, _provider.Height);

        public int2 Offset { get; set; }

        public float ElevationStep => DefaultElevationStep;

        public float3 PointToWorld(int2 point) => PointToWorld(point, -1);

        public float3 PointToWorld(int2 point, int elevation)
        {
            // A negative elevation means "read it from the map", at the unshifted point; tiles
            // outside the provider read as 0.
            var level = elevation < 0 ? GetElevation(point) : elevation;
            var shifted = point + Offset;
            return Translator.PointToWorld(new float2(shifted.x, shifted.y), level);
        }

        /// <summary>
        /// Fractional points are placed at height 0 whatever the terrain there.
        /// </summary>
        public float3 PointToWorld(float2 point)
        {
            return Translator.PointToWorld(new float2(point.x + Offset.x, point.y + Offset.y), 0f);
        }

        public int2 WorldToPoint(float3 world) => Translator.WorldToPoint(world) - Offset;

        public int2 WorldToPoint(Vector3 world) => WorldToPoint(new float3(world.x, world.y, world.z));

        public bool Raycast(Ray ray, out float3 hitPoint) => Raycast(ray, out _, out hitPoint);

        /// <summary>
        /// Walks down the ray from where it drops below the highest possible terrain and stops at
        /// the first sample that is at or under the ground of the tile below it.
        /// </summary>
        public bool Raycast(Ray ray, out int2 point, out float3 hitPoint)
        {
            point = default;
            hitPoint = default;

            var origin = new float3(ray.origin.x, ray.origin.y, ray.origin.z);
            var direction = new float3(ray.direction.x, ray.direction.y, ray.direction.z);
            // A ray pointing level or upward can't reach the ground plane, so it never hits.
            if (direction.y >= 0f)
            {
                return false;
            }

            var maxHeight = byte.MaxValue * ElevationStep;
            // t is measured in multiples of direction. Example: origin.y 200, direction.y -1 gives
            // start 72.5, where the ray drops below the highest terrain (127.5), and end 200,
            // where it reaches y 0.
            var start = origin.y > maxHeight ? (origin.y - maxHeight) / -direction.y : 0f;
            var end = origin.y / -direction.y;
            var length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            // Dividing by the direction's length makes each sample advance 0.05 world units along
            // the ray; length 2 gives a t step of 0.025.
            var step = RaycastStep / Math.Max(length, 1e-6f);

            // One extra step past end lets the walk reach y 0 or below, where elevation-0 ground
            // is hit.
            for (var t = start; t <= end + step; t += step)
            {
                var sample = new float3(origin.x + direction.x * t, origin.y + direction.y * t, origin.z + direction.z * t);
                var tile = WorldToPoint(sample);
                // Samples over tiles outside the map or area of interest are passed over, but the
                // walk goes on.
                if (!IsWithinMap(tile))
                {
                    continue;
                }

                var ground = GetElevation(tile) * ElevationStep;
                if (sample.y <= ground)
                {
                    point = tile;
                    // The hit's height is snapped to the tile's ground height, not the sample's.
                    hitPoint = new float3(sample.x, ground, sample.z);
                    return true;
                }
            }

            return false;
        }

        public int2[] PointsInCircle(int2 center, float radius)
        {
            var result = new List<int2>();
            foreach (var point in Shapes.Circle(Translator, center, radius))
            {
                if (IsWithinMap(point))
                {
                    result.Add(point);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Unlike the circle, the line's points are not clipped to the map.
        /// </summary>
        public int2[] PointsInLine(int2 start, int2 end) => Shapes.Line(Translator, start, end).ToArray();

        public int Distance(int2 a, int2 b) => Translator.Distance(a, b);

        public int DistancePythagorean(int2 a, int2 b) => Translator.DistancePythagorean(a, b);

        public int2[] NeighbouringPoints(int2 point)
        {
            var translator = Translator;
            var result = new int2[translator.diagonalNeighborCount];
            for (var n = 0; n < result.Length; n++)
            {
                var neighbour = translator.GetDiagonalNeighbor(point, n);
                // Neighbours outside the map become (0, 0) instead of being removed, so the array
                // keeps one slot per diagonal neighbour direction.
                result[n] = IsWithinMap(neighbour) ? neighbour : new int2(0, 0);
            }

            return result;
        }

        public bool IsWithinMap(int2 point)
        {
            if (!Translator.IsWithinMap(point))
            {
                return false;
            }

            if (_areaOfInterest.HasValue)
            {
                var area = _areaOfInterest.Value;
                return point.x >= area.xMin && point.x < area.xMax && point.y >= area.yMin && point.y < area.yMax;
            }

            return true;
        }

        public void SetAreaOfInterest(RectInt area)
        {
            _areaOfInterest = area;
        }

        public ICartographyConverter Copy(ICartographyProvider provider)
        {
            // The copy keeps offset, area of interest, translator type and chunk size, and reads
            // from the given provider.
            return new CartographyConverter(provider, _type, _chunkSize)
            {
                Offset = Offset,
                _areaOfInterest = _areaOfInterest
            };
        }

        /// <summary>
        /// Lets go of the map; the converter can't be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _provider = null;
            _areaOfInterest = null;
        }

        private int GetElevation(int2 point)
        {
            // Bounds are checked against the provider only, not the area of interest, so points
            // off the provider read as elevation 0.
            return point.x >= 0 && point.y >= 0 && point.x < _provider.Width && point.y < _provider.Height
                ? _provider.GetElevation(point)
                : 0;
        }
    }
}
