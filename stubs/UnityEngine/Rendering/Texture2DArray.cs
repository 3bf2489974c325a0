// Stand-in for the game engine's UnityEngine API: an array of equally sized 2D texture slices.
using System;

namespace UnityEngine {
    /// <summary>
    /// Apply does nothing, and SetPixels32 copies as many colours as fit, where Unity rejects an
    /// array too short for the slice.
    /// </summary>
    public sealed class Texture2DArray : Texture {
        private readonly Color32[][] _slices;
        private readonly int _width;
        private readonly int _height;

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear) {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            this.depth = depth;
            format = textureFormat;
            _slices = new Color32[depth][];
            for (int i = 0; i < depth; i++) {
                _slices[i] = new Color32[_width * _height];
            }
        }

        public override int width {
            get => _width;
            set { }
        }

        public override int height {
            get => _height;
            set { }
        }

        public int depth { get; }

        public TextureFormat format { get; }

        public void SetPixels32(Color32[] colors, int arrayElement) {
            Array.Copy(colors, _slices[arrayElement], Math.Min(colors.Length, _slices[arrayElement].Length));
        }

        internal void CopySliceFrom(Texture2D source, int arrayElement) {
            Color32[] pixels = source.GetPixels32();
            if (source.width == _width && source.height == _height) {
                SetPixels32(pixels, arrayElement);
            }
        }

        public void Apply() {
        }
    }
}
