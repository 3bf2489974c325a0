// Stand-in for the game engine's UnityEngine API: UI image showing a texture (held values).
namespace UnityEngine.UI {
    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }

        public override Texture mainTexture => texture;
    }
}
