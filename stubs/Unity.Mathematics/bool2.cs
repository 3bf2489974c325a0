// Stand-in for the game engine's Unity.Mathematics bool2: a 2-component bool vector, the result of vector comparisons.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool2 : IEquatable<bool2>
    {
        public bool x;
        public bool y;

        public bool2(bool x, bool y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(bool2 other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is bool2 other && Equals(other);

        public override int GetHashCode() => (x ? 1 : 0) | (y ? 2 : 0);

        public override string ToString() => $"bool2({x}, {y})";
    }
}
