// Stand-in for the game engine's UnityEngine API: renders the mesh of the sibling MeshFilter (holds its values only).
namespace UnityEngine {
    public class MeshRenderer : Renderer {
        internal override Bounds LocalBounds {
            get {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && (object)filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }
    }
}
