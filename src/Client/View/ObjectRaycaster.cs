/*
 * Turns a ray or sphere cast into map tiles by finding raycaster objects under the cast and
 * testing each again against its precise shape. A first physics cast gathers colliders. For each
 * hit, the object's target collider, or the combined mesh of its targets placed on a temporary
 * MeshCollider, is cast again, and the survivors are recorded with the tile under the object's
 * position. Both casts write into static buffers shared by all instances. The single-tile overload
 * sorts the collected hits and returns the lowest tile y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using UnityEngine;
using UnityEngine.Pool;

namespace SongsOfConquest.Client.View
{
    public class ObjectRaycaster : IObjectRaycaster
    {
        /// <summary>
        /// The collider under a sphere test is moved to layer 27, and the second cast is masked to
        /// 1 &lt;&lt; 27 so it only returns colliders on that layer; the layer assignment stays in
        /// place afterwards.
        /// </summary>
        private const int LAYER = 27;

        private static readonly RaycastHit[] CAST_BUFFER = new RaycastHit[256];
        /// <summary>
        /// A separate buffer keeps the inner sphere cast in CastAgainstCollider from overwriting
        /// CAST_BUFFER while GetHitPointFromHits is still iterating it. Each buffer holds 256 hits,
        /// and the NonAlloc calls drop any beyond that.
        /// </summary>
        private static readonly RaycastHit[] SECOND_CAST_BUFFER = new RaycastHit[256];
        
        /// <summary>
        /// Reused across calls: CastAgainstTargets clears it and refills it from _meshesToCombine,
        /// which is emptied after every combine.
        /// </summary>
        private Mesh _combinedMesh = new Mesh();
        private List<CombineInstance> _meshesToCombine = new List<CombineInstance>();

        public readonly struct HitPoint
        {
            public Vector2Int Tile { get; init; }

            public Vector3 ObjectPoint { get; init; }
            public float PhysicsDistance { get; init; }
            
            public IObjectRaycasterBehavior Object { get; init; }

            public class YComparer : IComparer<HitPoint>
            {
                public static readonly YComparer Instance = new YComparer();
            
                public int Compare(HitPoint x, HitPoint y)
                {
                    return x.Tile.y.CompareTo(y.Tile.y);
                }
            }
        }
        
        private enum CastType
        {
            Ray,
            Sphere
        }

        private readonly struct CastData
        {
            public CastType Type { get; init; }
            
            public Ray Ray { get; init; }
            public float Radius { get; init; }
        }
        
        /// <summary>
        /// Added to the object's world position before the tile lookup, so an object at (3, 0, 5)
        /// is converted at (3.05, 0, 5.05).
        /// </summary>
        private static Vector3 offset = new Vector3(1, 0, 1) * 0.05f;

        public bool RaycastPoint(Ray ray, ICartographyConverter converter, out Vector2Int hitPoint)
        {
            // The pooled list goes back to the pool when this scope ends, so only the copied Tile
            // leaves the method. For example, tiles (2, 7) and (4, 3) sort to (4, 3) first.
            using var _ = CollectionPool<List<HitPoint>, HitPoint>.Get(out var results);

            if (!RaycastPoint(ray, converter, results))
            {
                hitPoint = default;
                return false;
            }

            results.Sort(HitPoint.YComparer.Instance);

            hitPoint = results[0].Tile;
            return true;
        }

        public bool RaycastPoint(Ray ray, ICartographyConverter converter, List<HitPoint> results)
        {
            int count = Physics.RaycastNonAlloc(ray, CAST_BUFFER);
            if (count == 0)
                return false;

            var castData = new CastData
            {
                Type = CastType.Sphere,
                Ray = ray
            };

            return GetHitPointFromHits(castData, converter, CAST_BUFFER, count, results);
        }

        public bool SphereCastPoint(Ray ray, float radius, ICartographyConverter converter, List<HitPoint> results)
        {
            int count = Physics.SphereCastNonAlloc(ray, radius, CAST_BUFFER);
            if (count == 0)
                return false;

            var castData = new CastData
            {
                Type = CastType.Sphere,
                Ray = ray,
                Radius = radius
            };
            
            return GetHitPointFromHits(castData, converter, CAST_BUFFER, count, results);
        }

        /// <summary>
        /// For each first-pass hit, looks for an IObjectRaycasterBehavior on the hit collider's
        /// object or its children, and skips the hit if there is none or if the precise shape is
        /// missed. A behavior with a TargetCollider is tested against that collider alone;
        /// otherwise its targets are combined into one mesh.
        /// </summary>
        private bool GetHitPointFromHits(in CastData data, ICartographyConverter converter, RaycastHit[] hits, int hitCount, List<HitPoint> results)
        {
            bool didAddHit = false;
            
            // Starts at positive infinity in z, so the first added hit with a finite z sets
            // didAddHit; after that, the tracked point only moves to hits with a smaller z.
            var previousHitCastFloat = Vector3.forward * float.PositiveInfinity;
            
            for (var i = 0; i < hitCount; i++)
            {
                var hit = hits[i];
                var objectRaycasterBehavior = hit.collider.gameObject.GetComponentInChildren<IObjectRaycasterBehavior>();
                if (objectRaycasterBehavior == null)
                    continue;
                    
                RaycastHit targetHit;
                if (objectRaycasterBehavior.TargetCollider != null)
                {
                    if(!CastAgainstCollider(data, objectRaycasterBehavior.TargetCollider, out targetHit))
                        continue;
                }
                else
                {
                    if(!CastAgainstTargets(data, objectRaycasterBehavior.GetTargets(), out targetHit))
                        continue;
                }

                var objectPoint = objectRaycasterBehavior.WorldPosition + offset;
                var tile = converter.WorldToPoint(objectPoint).ToVector2Int();

                // Distance comes from the precise second cast, while the tile comes from the
                // object's position rather than from either hit point.
                results.Add(new HitPoint
                {
                    Tile = tile,
                    
                    PhysicsDistance = targetHit.distance,
                    
                    ObjectPoint = objectPoint,
                    Object = objectRaycasterBehavior
                });

                if(hit.point.z < previousHitCastFloat.z)
                {
                    didAddHit = true;
                    previousHitCastFloat = hit.point;
                }
            }

            return didAddHit;
        }

        private bool CastAgainstTargets(in CastData data, List<IObjectRaycasterTarget> targets, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (targets == null || targets.Count == 0)
                return false;
            
            for(var i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                if(!target.isValid)
                    continue;
                // Each valid target yields a new mesh; null or unreadable meshes are destroyed and
                // skipped, because combining needs readable vertex data.
                var mesh = target.GenerateMesh();
                if (!mesh || !mesh.isReadable)
                {
                    if (mesh)
                        UnityEngine.Object.Destroy(mesh);
                    continue;
                }
                
                // TRS bakes each target's position, rotation and scale into the vertices, so the
                // combined mesh is in world space and lines up with a collider at the origin with
                // an identity transform.
                _meshesToCombine.Add(new CombineInstance
                {
                    mesh = mesh,

                    transform = Matrix4x4.TRS(target.position, target.rotation, target.scale)
                });
            }
            
            _combinedMesh.Clear(false);
            _combinedMesh.CombineMeshes(_meshesToCombine.ToArray());

            for (var i = 0; i < _meshesToCombine.Count; i++)
            {
                UnityEngine.Object.Destroy(_meshesToCombine[i].mesh);
            }
            _meshesToCombine.Clear();
            
            bool didRaycast =  false;
            if (_combinedMesh.vertices.Length > 0) //Don't bother if the mesh is empty, zero-sized meshes can cause warnings/errors
            {
                // A fresh GameObject holds the MeshCollider for the second cast and is destroyed
                // right after it.
                var go = new GameObject("ObjectRaycasterSpriteCollider");
            
                var collider = go.AddComponent<MeshCollider>();
                collider.sharedMesh = _combinedMesh;

                didRaycast = CastAgainstCollider(data, collider, out hitInfo);

                UnityEngine.Object.Destroy(go);
            }

            return didRaycast;
        }
        
        private bool CastAgainstCollider(in CastData data, Collider collider, out RaycastHit hitInfo)
        {
            switch(data.Type)
            {
                case CastType.Ray:
                {
                    return collider.Raycast(data.Ray, out hitInfo, float.MaxValue);
                }
                case CastType.Sphere:
                {
                    collider.gameObject.layer = LAYER;
                    int secondCount = Physics.SphereCastNonAlloc(data.Ray, data.Radius, SECOND_CAST_BUFFER, float.PositiveInfinity, 1 << LAYER);
                    for (var i = 0; i < secondCount; i++)
                    {
                        var raycastHit = SECOND_CAST_BUFFER[i];
                        // Other colliders already on layer 27 can appear in the buffer, so only a
                        // hit on this exact collider counts.
                        if (raycastHit.collider == collider)
                        {
                            hitInfo = raycastHit;
                            return true;
                        }
                    }

                    hitInfo = default;
                    return false;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static Mesh SpriteToMesh(Sprite sprite)
        {
            if (sprite == null)
                return null;
            
            var mesh = new Mesh();

            // Sprite vertices are 2D, so z becomes 0, and the ushort triangle indices widen to
            // int. A null sprite yields null, which CastAgainstTargets skips.
            mesh.SetVertices(Array.ConvertAll(sprite.vertices, i => (Vector3)i));
            mesh.SetUVs(0, sprite.uv.ToList());
            mesh.SetTriangles(Array.ConvertAll(sprite.triangles, i => (int)i), 0);

            return mesh;
        }
    }
}
