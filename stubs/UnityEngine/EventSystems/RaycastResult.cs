// Stand-in for the game engine's UnityEngine API: one UI raycast hit.
namespace UnityEngine.EventSystems {
    public struct RaycastResult {
        public GameObject gameObject { get; set; }

        public float distance;
        public int index;
    }
}
