using System;
using Fennelia.Grid;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Converts between map points and world positions and answers grid questions for one map.
    /// </summary>
    public interface ICartographyConverter : IDisposable
    {
        Translator Translator { get; }

        /// <summary>
        /// Size of the map in tiles.
        /// </summary>
        int2 WorldSize { get; }

        /// <summary>
        /// Added to a map point to get its tile in the world.
        /// </summary>
        int2 Offset { get; set; }

        /// <summary>
        /// World height of one elevation level.
        /// </summary>
        float ElevationStep { get; }

        /// <summary>
        /// World position of the tile centre at the tile's own elevation.
        /// </summary>
        float3 PointToWorld(int2 point);

        /// <summary>
        /// World position of the tile centre at the given elevation level; a negative elevation
        /// takes the tile's own.
        /// </summary>
        float3 PointToWorld(int2 point, int elevation);

        /// <summary>
        /// World position of a point between tile centres, at ground level.
        /// </summary>
        float3 PointToWorld(float2 point);

        int2 WorldToPoint(float3 world);
        int2 WorldToPoint(Vector3 world);

        /// <summary>
        /// Where the ray first meets the terrain.
        /// </summary>
        bool Raycast(Ray ray, out float3 hitPoint);

        /// <summary>
        /// The map point and world position where the ray first meets the terrain.
        /// </summary>
        bool Raycast(Ray ray, out int2 point, out float3 hitPoint);

        /// <summary>
        /// The map points within the radius of the centre, the centre included.
        /// </summary>
        int2[] PointsInCircle(int2 center, float radius);

        /// <summary>
        /// The map points on the straight line from start to end, both included.
        /// </summary>
        int2[] PointsInLine(int2 start, int2 end);

        /// <summary>
        /// Steps between two points over the grid.
        /// </summary>
        int Distance(int2 a, int2 b);

        /// <summary>
        /// Straight-line distance between the tile centres, rounded to whole tiles.
        /// </summary>
        int DistancePythagorean(int2 a, int2 b);

        /// <summary>
        /// One entry per grid direction; directions that leave the map hold int2.zero.
        /// </summary>
        int2[] NeighbouringPoints(int2 point);

        bool IsWithinMap(int2 point);

        /// <summary>
        /// Restricts IsWithinMap to the given rectangle of map points.
        /// </summary>
        void SetAreaOfInterest(RectInt area);

        /// <summary>
        /// A converter of the same grid layout over another map.
        /// </summary>
        ICartographyConverter Copy(ICartographyProvider provider);
    }
}
