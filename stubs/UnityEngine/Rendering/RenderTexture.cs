// Stand-in for the game engine's UnityEngine API: a render target; holds its size only.
namespace UnityEngine {
    public class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public bool IsCreated() => Created;

        internal bool Created { get; private set; }

        public bool Create() {
            Created = true;
            return true;
        }

        public void Release() {
            Created = false;
        }

        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) {
            temp?.Release();
        }

        public static RenderTexture active { get; set; }
    }
}
