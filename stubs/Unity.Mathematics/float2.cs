// Stand-in for the game engine's Unity.Mathematics float2: a 2-component float vector with componentwise math.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public static readonly float2 zero;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float2 v)
        {
            x = v.x;
            y = v.y;
        }

        public float2 xy => new float2(x, y);
        public float2 yx => new float2(y, x);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static bool2 operator <=(float2 a, float b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator >=(float2 a, float b) => new bool2(a.x >= b, a.y >= b);

        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public static implicit operator float2(float v) => new float2(v, v);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        /// <summary>
        /// Components are compared with float.Equals, so NaN equals NaN here, unlike
        /// Unity.Mathematics, whose Equals uses == and treats a NaN component as unequal.
        /// </summary>
        public bool Equals(float2 other) => x.Equals(other.x) && y.Equals(other.y);

        public override bool Equals(object obj) => obj is float2 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x.GetHashCode() * 73856093 ^ y.GetHashCode() * 19349663);

        public override string ToString() => $"float2({x}, {y})";
    }
}
