// Stand-in for the game engine's Unity.Mathematics int4: a 4-component int vector with componentwise math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int4 : IEquatable<int4>
    {
        public int x;
        public int y;
        public int z;
        public int w;

        public static readonly int4 zero;

        public int4(int x, int y, int z, int w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public bool Equals(int4 other) => x == other.x && y == other.y && z == other.z && w == other.w;

        public override bool Equals(object obj) => obj is int4 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663 ^ z * 83492791 ^ w * 50331653);

        public override string ToString() => $"int4({x}, {y}, {z}, {w})";
    }
}
