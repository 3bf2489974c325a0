// Stand-in for the game engine's UnityEngine API: box collider (axis-aligned in world space).
using System;

namespace UnityEngine {
    public sealed class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds {
            get {
                Vector3 scale = transform.lossyScale;
                Vector3 worldSize = Vector3.Scale(size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(center), worldSize);
            }
        }
    }
}
