// Stand-in for the game engine's UnityEngine API: a rectangle of a texture with its quad geometry.
using System;

namespace UnityEngine {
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

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            var sprite = new Sprite {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
            sprite.BuildQuad();
            return sprite;
        }

        private void BuildQuad() {
            Vector2 min = -pivot / pixelsPerUnit;
            Vector2 max = (rect.size - pivot) / pixelsPerUnit;
            _vertices = new[] { new Vector2(min.x, max.y), new Vector2(max.x, max.y), new Vector2(min.x, min.y), new Vector2(max.x, min.y) };
            float tw = texture != null ? texture.width : Math.Max(1f, rect.width);
            float th = texture != null ? texture.height : Math.Max(1f, rect.height);
            _uv = new[] {
                new Vector2(rect.xMin / tw, rect.yMax / th), new Vector2(rect.xMax / tw, rect.yMax / th),
                new Vector2(rect.xMin / tw, rect.yMin / th), new Vector2(rect.xMax / tw, rect.yMin / th)
            };
            _triangles = new ushort[] { 0, 1, 3, 3, 2, 0 };
        }
    }
}
