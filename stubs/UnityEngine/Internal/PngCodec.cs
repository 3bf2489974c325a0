// Stand-in for the game engine's UnityEngine API: minimal PNG writer/reader (8-bit RGB/RGBA, non-interlaced) for Texture2D.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine.Internal {
    /// <summary>
    /// Encode always writes an 8-bit RGBA PNG made of the signature, IHDR, one zlib-compressed IDAT
    /// and IEND, each chunk with its CRC; rows go top to bottom, each with filter 0. TryDecode
    /// walks the chunks and gathers the IDAT data, inflates it and undoes the per-row filters. It
    /// flips the rows back into bottom-first order and expands grey and grey-alpha samples to
    /// Color32.
    /// </summary>
    internal static class PngCodec {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] _crcTable;

        // Pixels are stored bottom row first, as Texture2D keeps them.
        public static byte[] Encode(Color32[] pixels, int width, int height) {
            using (var output = new MemoryStream()) {
                output.Write(Signature, 0, Signature.Length);
                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(output, "IHDR", header);
                byte[] raw = new byte[(width * 4 + 1) * height];
                int o = 0;
                for (int y = height - 1; y >= 0; y--) {
                    raw[o++] = 0;
                    for (int x = 0; x < width; x++) {
                        Color32 c = pixels[y * width + x];
                        raw[o++] = c.r;
                        raw[o++] = c.g;
                        raw[o++] = c.b;
                        raw[o++] = c.a;
                    }
                }
                using (var compressed = new MemoryStream()) {
                    using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) {
                        z.Write(raw, 0, raw.Length);
                    }
                    WriteChunk(output, "IDAT", compressed.ToArray());
                }
                WriteChunk(output, "IEND", Array.Empty<byte>());
                return output.ToArray();
            }
        }

        public static bool TryDecode(byte[] data, out Color32[] pixels, out int width, out int height) {
            pixels = null;
            width = 0;
            height = 0;
            if (data == null || data.Length < 8) {
                return false;
            }
            for (int i = 0; i < 8; i++) {
                if (data[i] != Signature[i]) {
                    return false;
                }
            }
            int pos = 8;
            int bitDepth = 0;
            int colorType = 0;
            int interlace = 0;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length) {
                int length = (int)ReadBigEndian(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (start + length > data.Length) {
                    return false;
                }
                if (type == "IHDR") {
                    width = (int)ReadBigEndian(data, start);
                    height = (int)ReadBigEndian(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                } else if (type == "IDAT") {
                    idat.Write(data, start, length);
                } else if (type == "IEND") {
                    break;
                }
                pos = start + length + 4;
            }
            int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 0 ? 1 : colorType == 4 ? 2 : 0;
            // Only 8-bit grey, grey-alpha, RGB and RGBA images without interlacing decode; palette
            // images return false here, whereas Unity's ImageConversion.LoadImage reads them.
            if (bitDepth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0) {
                return false;
            }
            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var result = new MemoryStream()) {
                z.CopyTo(result);
                raw = result.ToArray();
            }
            int stride = width * channels;
            if (raw.Length < (stride + 1) * height) {
                return false;
            }
            var prev = new byte[stride];
            var line = new byte[stride];
            pixels = new Color32[width * height];
            int r = 0;
            for (int row = 0; row < height; row++) {
                byte filter = raw[r++];
                for (int i = 0; i < stride; i++) {
                    int a = i >= channels ? line[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    int x = raw[r++];
                    switch (filter) {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) / 2; break;
                        case 4: x += Paeth(a, b, c); break;
                    }
                    line[i] = (byte)x;
                }
                int y = height - 1 - row;
                for (int px = 0; px < width; px++) {
                    int i = px * channels;
                    Color32 col;
                    switch (channels) {
                        case 4: col = new Color32(line[i], line[i + 1], line[i + 2], line[i + 3]); break;
                        case 3: col = new Color32(line[i], line[i + 1], line[i + 2], 255); break;
                        case 2: col = new Color32(line[i], line[i], line[i], line[i + 1]); break;
                        default: col = new Color32(line[i], line[i], line[i], 255); break;
                    }
                    pixels[y * width + px] = col;
                }
                byte[] t = prev;
                prev = line;
                line = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c) {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream output, string type, byte[] payload) {
            var len = new byte[4];
            WriteBigEndian(len, 0, (uint)payload.Length);
            output.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(payload, 0, payload.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFFu);
            crc = Crc(payload, crc) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc);
            output.Write(crcBytes, 0, 4);
        }

        private static uint Crc(byte[] bytes, uint crc) {
            if (_crcTable == null) {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++) {
                    uint c = n;
                    for (int k = 0; k < 8; k++) {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                _crcTable = table;
            }
            foreach (byte b in bytes) {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value) {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset) =>
            (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
    }
}
