/*
 * Wraps GZip over in-memory streams and pairs it with Base64, so compressed bytes can be stored as
 * text. A null input yields null at every step rather than an exception.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Fennelia.Utilities
{
    /// <summary>
    /// GZip compression of byte arrays, and byte arrays stored as text (compressed, then Base64).
    /// </summary>
    public static class ByteExtensions
    {
        public static byte[] Compress(this byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using (var output = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the GZip stream is disposed;
                // disposing it writes the final block and footer that ToArray must include.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    gzip.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] compressed)
        {
            if (compressed == null)
            {
                return null;
            }

            using (var input = new MemoryStream(compressed))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // Reads until the end of the GZip data; input that is not GZip makes the stream
                // throw InvalidDataException.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        public static string PackAndCompressToBase64(this byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data.Compress());
        }

        public static byte[] UnpackAndDecompressFromBase64(this string packed)
        {
            // Text that is not valid Base64 makes Convert throw a FormatException.
            return packed == null ? null : Convert.FromBase64String(packed).Decompress();
        }
    }
}
