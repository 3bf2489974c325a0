// Stand-in for the game engine's UnityEngine API: drawing calls. Nothing draws; texture copies between in-memory textures are done.
namespace UnityEngine {
    public static class Graphics {
        public static void Blit(Texture source, RenderTexture dest, Material mat) {
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) {
            if (srcMip == 0 && dstMip == 0 && src is Texture2D tex && dst is Texture2DArray array) {
                array.CopySliceFrom(tex, dstElement);
            }
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) {
        }
    }
}
