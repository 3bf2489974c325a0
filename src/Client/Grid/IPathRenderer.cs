/*
 * Declares drawing of a path with its remaining and maximum reach, a click marker on a grid cell,
 * and clearing, with disposal through IDisposable.
 */
using Fennelia.Pathfinding;
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    public interface IPathRenderer : IDisposable
    {
        public void Draw(PathNode[] points, float reachLeft, float maxReach, PathNode reachablePoint, PathNode desiredDestination);

        public void DrawClickMarker(Vector2Int target);
        public void Clear();
    }
}
