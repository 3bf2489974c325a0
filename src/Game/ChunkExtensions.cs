using System;

namespace SongsOfConquest
{
    /// <summary>Splits data into pieces no larger than a given size, for sending in several messages.</summary>
    public static class ChunkExtensions
    {
        /// <summary>Consecutive pieces of at most chunkSize bytes; 20000 bytes in 8192-byte chunks gives 8192, 8192 and 3616.</summary>
        public static byte[][] SplitIntoChunks(this byte[] data, int chunkSize)
        {
            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSize));
            }

            int count = (data.Length + chunkSize - 1) / chunkSize;
            var chunks = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                int length = Math.Min(chunkSize, data.Length - i * chunkSize);
                chunks[i] = new byte[length];
                Buffer.BlockCopy(data, i * chunkSize, chunks[i], 0, length);
            }

            return chunks;
        }

        /// <summary>Consecutive pieces of at most chunkSize characters; an empty text gives one empty piece.</summary>
        public static string[] SplitIntoChunks(this string text, int chunkSize)
        {
            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSize));
            }

            if (string.IsNullOrEmpty(text))
            {
                return new[] { string.Empty };
            }

            int count = (text.Length + chunkSize - 1) / chunkSize;
            var chunks = new string[count];
            for (int i = 0; i < count; i++)
            {
                chunks[i] = text.Substring(i * chunkSize, Math.Min(chunkSize, text.Length - i * chunkSize));
            }

            return chunks;
        }
    }
}
