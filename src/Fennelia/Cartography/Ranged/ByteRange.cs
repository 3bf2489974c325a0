using System;

namespace Fennelia.Cartography.Ranged
{
    /// <summary>
    /// An inclusive range of map layer values.
    /// </summary>
    [Serializable]
    public struct ByteRange
    {
        public byte min;
        public byte max;

        public ByteRange(byte min, byte max)
        {
            this.min = Math.Min(min, max);
            this.max = Math.Max(min, max);
        }

        public bool Contains(byte value) => value >= min && value <= max;
    }
}
