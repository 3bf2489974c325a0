// Stand-in for the game engine's Unity.Mathematics int3: a 3-component int vector with componentwise math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int3 : IEquatable<int3>
    {
        public int x;
        public int y;
        public int z;

        public bool Equals(int3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is int3 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663 ^ z * 83492791);

        public override string ToString() => $"int3({x}, {y}, {z})";
    }
}
