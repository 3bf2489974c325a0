// Stand-in for the game engine's UnityEngine API: collider testing rays against a mesh's triangles.
namespace UnityEngine {
    public sealed class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds {
            get {
                if ((object)sharedMesh == null) {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector3[] verts = sharedMesh.vertices;
                if (verts.Length == 0) {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var b = new Bounds(transform.TransformPoint(verts[0]), Vector3.zero);
                foreach (Vector3 v in verts) {
                    b.Encapsulate(transform.TransformPoint(v));
                }
                return b;
            }
        }

        internal override bool RaycastInternal(Ray ray, out RaycastHit hitInfo) {
            hitInfo = default;
            if ((object)sharedMesh == null) {
                return false;
            }
            Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
            Vector3 localDir = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            if (!sharedMesh.RaycastLocal(localOrigin, localDir, out float t, out Vector3 localPoint)) {
                return false;
            }
            Vector3 worldPoint = transform.TransformPoint(localPoint);
            // As in the base class, the hit keeps a zero normal, while Unity reports the struck
            // triangle's surface normal.
            hitInfo = new RaycastHit(this, worldPoint, Vector3.Distance(ray.origin, worldPoint));
            return true;
        }
    }
}
