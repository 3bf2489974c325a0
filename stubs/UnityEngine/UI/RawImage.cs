// Stand-in for the game engine's UnityEngine API: UI image showing a texture (held values).
namespace UnityEngine.UI {
    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => texture;
    }
}
