// Stand-in for the game engine's UnityEngine API: one mesh and transform to merge with Mesh.CombineMeshes.
namespace UnityEngine {
    public struct CombineInstance {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }
}
