using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Checks on paths returned by the pathfinder (start node first, cumulative costs).
/// </summary>
public static class PathNodeExtensions
{
    /// <summary>
    /// A path is usable when it holds the start and at least one step; the pathfinder returns an
    /// empty path when the destination can't be reached.
    /// </summary>
    public static bool GetIsValid(this PathNode[] path) => path != null && path.Length > 1;

    /// <summary>
    /// The path exists and every node on it can be entered; a path that ends on a blocked
    /// destination (its last cost is infinite) is not fully traversable.
    /// </summary>
    public static bool IsFullyTraversable(this PathNode[] path)
    {
        if (path == null || path.Length == 0)
        {
            return false;
        }

        foreach (var node in path)
        {
            if (float.IsInfinity(node.travelCost) || float.IsNaN(node.travelCost))
            {
                return false;
            }
        }

        return true;
    }

    public static bool ContainsPoint(this PathNode[] path, int2 point)
    {
        if (path == null)
        {
            return false;
        }

        foreach (var node in path)
        {
            if (node.point.x == point.x && node.point.y == point.y)
            {
                return true;
            }
        }

        return false;
    }

    public static bool ContainsPoint(this PathNode[] path, Vector2Int point) => path.ContainsPoint(new int2(point.x, point.y));
}
