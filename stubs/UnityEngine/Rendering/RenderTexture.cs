// Stand-in for the game engine's UnityEngine API: a render target; holds its size only.
namespace UnityEngine {
    public class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public void Release() {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) {
            temp?.Release();
        }
    }
}
