// Stand-in for the game engine's Unity.Mathematics bool3: a 3-component bool vector, the result of vector comparisons.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator |(bool3 a, bool3 b) => new bool3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static bool3 operator ==(bool3 a, bool3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(bool3 a, bool3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);

        public bool Equals(bool3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is bool3 other && Equals(other);

        public override int GetHashCode() => (x ? 1 : 0) | (y ? 2 : 0) | (z ? 4 : 0);

        public override string ToString() => $"bool3({x}, {y}, {z})";
    }
}
