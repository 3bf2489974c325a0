// Stand-in for the game engine's UnityEngine API: ray and sphere casts against the active colliders of the scene.
using System;
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine {
    public static class Physics {
        public const int DefaultRaycastLayers = -5;

        private static List<RaycastHit> CastAll(Ray ray, float radius, float maxDistance, int layerMask) {
            var hits = new List<RaycastHit>();
            foreach (Object o in ObjectRegistry.EnumerateSceneObjects(typeof(Collider), false)) {
                var collider = (Collider)o;
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) {
                    continue;
                }
                RaycastHit hit;
                bool didHit;
                if (radius > 0f) {
                    // Sphere casts only test the ray against bounds widened by the radius, so
                    // point lies on the ray; Unity sweeps a true sphere and reports the surface
                    // contact point.
                    Bounds b = collider.bounds;
                    b.Expand(radius * 2f);
                    didHit = b.IntersectRay(ray, out float d);
                    hit = new RaycastHit(collider, ray.GetPoint(d), d);
                } else {
                    didHit = collider.RaycastInternal(ray, out hit);
                }
                if (didHit && hit.distance <= maxDistance) {
                    hits.Add(hit);
                }
            }
            // Sorted nearest first here; Unity leaves NonAlloc result order undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results) {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) {
                results[i] = hits[i];
            }
            return count;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => RaycastNonAlloc(ray, results, float.PositiveInfinity, DefaultRaycastLayers);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) =>
            Fill(CastAll(ray, 0f, maxDistance, layerMask), results);

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results) =>
            SphereCastNonAlloc(ray, radius, results, float.PositiveInfinity, DefaultRaycastLayers);

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask) =>
            Fill(CastAll(ray, radius, maxDistance, layerMask), results);
    }
}
