// Stand-in for the game engine's Unity.Mathematics float3: a 3-component float vector with componentwise math.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float2 xz => new float2(x, z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        /// <summary>
        /// Components are compared with float.Equals, so NaN equals NaN here, unlike
        /// Unity.Mathematics, whose Equals uses == and treats a NaN component as unequal.
        /// </summary>
        public bool Equals(float3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);

        public override bool Equals(object obj) => obj is float3 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x.GetHashCode() * 73856093 ^ y.GetHashCode() * 19349663 ^ z.GetHashCode() * 83492791);

        public override string ToString() => $"float3({x}, {y}, {z})";
    }
}
