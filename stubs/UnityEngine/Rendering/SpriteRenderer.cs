// Stand-in for the game engine's UnityEngine API: renders a sprite (holds its values only).
namespace UnityEngine {
    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        internal override Bounds LocalBounds => (object)sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
