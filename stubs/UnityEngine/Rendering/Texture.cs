// Stand-in for the game engine's UnityEngine API: base of textures; holds size and sampling settings, draws nothing.
namespace UnityEngine {
    public class Texture : Object {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public int anisoLevel { get; set; } = 1;

        public int mipmapCount { get; protected set; } = 1;
    }
}
