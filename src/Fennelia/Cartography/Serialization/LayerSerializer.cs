using System;
using System.Collections.Generic;

namespace Fennelia.Cartography.Serialization
{
    /// <summary>
    /// Packs a map layer (one byte per tile) as runs of equal values, and unpacks it again.
    /// </summary>
    public static class LayerSerializer
    {
        /// <summary>
        /// Pairs of (run length, value); runs are at most 255 long.
        /// </summary>
        public static byte[] Pack(byte[] layer)
        {
            var result = new List<byte>();
            var i = 0;
            while (i < layer.Length)
            {
                var value = layer[i];
                var run = 1;
                while (i + run < layer.Length && layer[i + run] == value && run < byte.MaxValue)
                {
                    run++;
                }

                result.Add((byte)run);
                result.Add(value);
                i += run;
            }

            return result.ToArray();
        }

        public static byte[] Unpack(byte[] packed, int length)
        {
            var result = new byte[length];
            var position = 0;
            for (var i = 0; i + 1 < packed.Length && position < length; i += 2)
            {
                var run = Math.Min(packed[i], length - position);
                for (var r = 0; r < run; r++)
                {
                    result[position++] = packed[i + 1];
                }
            }

            return result;
        }
    }
}
