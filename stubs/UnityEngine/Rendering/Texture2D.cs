// Stand-in for the game engine's UnityEngine API: a 2D texture keeping its pixels in memory (bottom row first).
using System;
using UnityEngine.Internal;

namespace UnityEngine {
    /// <summary>
    /// Pixels sit in a managed array, so Apply has nothing to upload and does nothing, and
    /// LoadImage ignores markNonReadable, leaving the texture readable where Unity would not.
    /// </summary>
    public class Texture2D : Texture, ICloneableEngineObject {
        private Color32[] _pixels;
        private int _width;
        private int _height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(_width, _height), 2)) : 1;
            _pixels = new Color32[_width * _height];
        }

        public override int width {
            get => _width;
            set { }
        }

        public override int height {
            get => _height;
            set { }
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y) {
            x = Math.Clamp(x, 0, _width - 1);
            y = Math.Clamp(y, 0, _height - 1);
            return _pixels[y * _width + x];
        }

        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= _width || y >= _height) {
                return;
            }
            _pixels[y * _width + x] = color;
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void Apply() {
        }

        public byte[] EncodeToPNG() => PngCodec.Encode(_pixels, _width, _height);

        // There is no JPEG codec here: the bytes are a lossless PNG image, which LoadImage reads back.
        public byte[] EncodeToJPG() => PngCodec.Encode(_pixels, _width, _height);

        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable) {
            if (!PngCodec.TryDecode(data, out Color32[] pixels, out int w, out int h)) {
                return false;
            }
            _width = w;
            _height = h;
            _pixels = pixels;
            return true;
        }

        // Raw data is read as 4 bytes per pixel (RGBA order, or ARGB for ARGB32), or 1 byte for single-channel formats.
        public void LoadRawTextureData(byte[] data) {
            // Data shorter than the texture fills only the leading pixels and leaves the rest,
            // where Unity throws on a buffer that is too small.
            int count = _width * _height;
            if (format == TextureFormat.Alpha8 || format == TextureFormat.R8) {
                for (int i = 0; i < count && i < data.Length; i++) {
                    _pixels[i] = format == TextureFormat.Alpha8 ? new Color32(0, 0, 0, data[i]) : new Color32(data[i], 0, 0, 255);
                }
                return;
            }
            for (int i = 0; i < count && i * 4 + 3 < data.Length; i++) {
                int o = i * 4;
                _pixels[i] = format == TextureFormat.ARGB32
                    ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o])
                    : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }

        Object ICloneableEngineObject.CloneEngineObject() {
            var copy = new Texture2D(_width, _height, format, mipmapCount > 1);
            Array.Copy(_pixels, copy._pixels, _pixels.Length);
            copy.filterMode = filterMode;
            copy.wrapMode = wrapMode;
            copy.anisoLevel = anisoLevel;
            return copy;
        }
    }
}
