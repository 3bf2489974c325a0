/*
 * Casts a ray, or a sphere of given radius, against objects and turns hits into grid points with
 * an ICartographyConverter, either as one out point or into a caller-supplied list of
 * ObjectRaycaster.HitPoint.
 */
using Fennelia.Cartography;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public interface IObjectRaycaster
    {
        public bool RaycastPoint(Ray ray, ICartographyConverter converter, out Vector2Int hitPoint);
        bool RaycastPoint(Ray ray, ICartographyConverter converter, List<ObjectRaycaster.HitPoint> results);
        bool SphereCastPoint(Ray ray, float radius, ICartographyConverter converter, List<ObjectRaycaster.HitPoint> results);
    }
}
