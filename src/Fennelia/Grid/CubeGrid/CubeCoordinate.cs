using System;
using Unity.Mathematics;

namespace Fennelia.Grid.CubeGrid
{
    /// <summary>
    /// Cube coordinates of a hex (q + r + s = 0), converted from and to offset rows where odd rows
    /// are shifted half a hex towards +x. Distances are simple in cube form.
    /// </summary>
    public readonly struct CubeCoordinate : IEquatable<CubeCoordinate>
    {
        public readonly int q;
        public readonly int r;
        public int s => -q - r;

        public CubeCoordinate(int q, int r)
        {
            this.q = q;
            this.r = r;
        }

        public static CubeCoordinate FromOffset(int2 point)
        {
            var q = point.x - (point.y - (point.y & 1)) / 2;
            return new CubeCoordinate(q, point.y);
        }

        public static int Distance(CubeCoordinate a, CubeCoordinate b)
        {
            return (Math.Abs(a.q - b.q) + Math.Abs(a.r - b.r) + Math.Abs(a.s - b.s)) / 2;
        }

        public bool Equals(CubeCoordinate other) => q == other.q && r == other.r;
        public override bool Equals(object obj) => obj is CubeCoordinate other && Equals(other);
        public override int GetHashCode() => (q * 397) ^ r;
        public override string ToString() => $"({q}, {r}, {s})";
    }
}
