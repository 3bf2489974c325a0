// Stand-in for the game engine's UnityEngine API: renders a sprite (holds its values only).
namespace UnityEngine {
    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public Vector2 size { get; set; } = Vector2.one;

        public SpriteDrawMode drawMode { get; set; }

        internal override Bounds LocalBounds => (object)sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public enum SpriteDrawMode {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }
}
