using System;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Makes fresh seeds for new maps and match settings. Each call gives a new value from one
    /// shared random source, which itself starts from an unpredictable seed.
    /// </summary>
    public static class RandomSeedGenerator
    {
        private static readonly object _lock = new object();
        private static readonly Random _random = new Random(Guid.NewGuid().GetHashCode());
        private static readonly byte[] _buffer = new byte[sizeof(uint)];

        /// <summary>
        /// A random value over the whole range of uint.
        /// </summary>
        public static uint GenerateUint()
        {
            lock (_lock)
            {
                _random.NextBytes(_buffer);
                return BitConverter.ToUInt32(_buffer, 0);
            }
        }
    }
}
