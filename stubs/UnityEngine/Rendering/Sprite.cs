// Stand-in for the game engine's UnityEngine API: a rectangle of a texture with its quad geometry.
namespace UnityEngine {
    /// <summary>
    /// Nothing sets texture or geometry, so they stay null, unlike sprites in Unity.
    /// </summary>
    public sealed class Sprite : Object {
        private Vector2[] _vertices;
        private Vector2[] _uv;
        private ushort[] _triangles;

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds {
            get {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        public Vector2[] vertices => _vertices;

        public Vector2[] uv => _uv;

        public ushort[] triangles => _triangles;
    }
}
