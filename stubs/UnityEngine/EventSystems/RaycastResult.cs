// Stand-in for the game engine's UnityEngine API: one UI raycast hit.
namespace UnityEngine.EventSystems {
    public struct RaycastResult {
        public GameObject gameObject { get; set; }

        public float distance;
        public int index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public bool isValid => gameObject != null;

        public void Clear() {
            gameObject = null;
            distance = 0f;
            index = 0;
            depth = 0;
        }
    }
}
