// Stand-in for the game engine's Unity.Mathematics float4: a 4-component float vector with componentwise math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float3 xyz => new float3(x, y, z);
        public float3 yzw => new float3(y, z, w);
        public float2 zw => new float2(z, w);

        public bool Equals(float4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);

        public override bool Equals(object obj) => obj is float4 other && Equals(other);

        // Same value in every run, so hashed collections keep a stable order.
        public override int GetHashCode() => unchecked(x.GetHashCode() * 73856093 ^ y.GetHashCode() * 19349663 ^ z.GetHashCode() * 83492791 ^ w.GetHashCode() * 50331653);

        public override string ToString() => $"float4({x}, {y}, {z}, {w})";
    }
}
