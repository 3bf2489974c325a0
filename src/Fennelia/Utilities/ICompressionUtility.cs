namespace Fennelia.Utilities
{
    /// <summary>Compresses text to bytes and back.</summary>
    public interface ICompressionUtility
    {
        byte[] Compress(string text);

        /// <summary>Compresses on a worker thread; the handle completes with the bytes.</summary>
        Async<byte[]> CompressAsync(string text);

        string Decompress(byte[] bytes);
    }
}
