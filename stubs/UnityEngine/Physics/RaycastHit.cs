// Stand-in for the game engine's UnityEngine API: result of a physics ray test.
namespace UnityEngine {
    public struct RaycastHit {
        private Collider _collider;

        internal RaycastHit(Collider collider, Vector3 point, float distance) {
            _collider = collider;
            this.point = point;
            this.distance = distance;
            normal = Vector3.zero;
        }

        public Collider collider => _collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }
    }
}
