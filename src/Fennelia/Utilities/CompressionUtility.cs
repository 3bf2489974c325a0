using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace Fennelia.Utilities
{
    /// <summary>
    /// UTF-8 text compressed with GZip. Decompress returns null for bytes that are not GZip data.
    /// </summary>
    public class CompressionUtility : ICompressionUtility
    {
        public byte[] Compress(string text)
        {
            var input = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    gzip.Write(input, 0, input.Length);
                }

                return output.ToArray();
            }
        }

        public Async<byte[]> CompressAsync(string text)
        {
            var async = new Async<byte[]>();
            var task = Task.Run(() => Compress(text));
            // The result is read on the caller's side by polling IsCompleted, so completing from
            // the worker thread is enough.
            task.ContinueWith(t => async.Complete(t.IsFaulted ? null : t.Result));
            return async;
        }

        public string Decompress(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 2 || bytes[0] != 0x1f || bytes[1] != 0x8b)
            {
                return null;
            }

            using (var input = new MemoryStream(bytes))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
