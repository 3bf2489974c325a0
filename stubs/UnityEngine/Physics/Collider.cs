// Stand-in for the game engine's UnityEngine API: base of colliders; ray tests are computed for real.
namespace UnityEngine {
    public class Collider : Component {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            if (!enabled || !gameObject.activeInHierarchy || !RaycastInternal(ray, out hitInfo) || hitInfo.distance > maxDistance) {
                hitInfo = default;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests only the bounding box and leaves normal zero; Unity uses the real shape and gives
        /// the surface normal.
        /// </summary>
        internal virtual bool RaycastInternal(Ray ray, out RaycastHit hitInfo) {
            Bounds b = bounds;
            if (b.IntersectRay(ray, out float distance)) {
                hitInfo = new RaycastHit(this, ray.GetPoint(distance), distance);
                return true;
            }
            hitInfo = default;
            return false;
        }
    }
}
