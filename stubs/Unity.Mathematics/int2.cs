// Stand-in for the game engine's Unity.Mathematics int2: a 2-component int vector with componentwise math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public static readonly int2 zero;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int2(int2 v)
        {
            x = v.x;
            y = v.y;
        }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);

        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is int2 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);

        public override string ToString() => $"int2({x}, {y})";
    }
}
