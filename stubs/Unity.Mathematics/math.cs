// Stand-in for the game engine's Unity.Mathematics math: the static math functions (scalar and componentwise).
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265358979323846f;

        public static float2 float2(float x, float y) => new float2(x, y);

        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => float.IsNaN(b) || a < b ? a : b;
        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));

        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => float.IsNaN(b) || a > b ? a : b;
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));

        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));

        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);

        public static int abs(int x) => x < 0 ? -x : x;
        public static float abs(float x) => Math.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));

        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;

        public static float floor(float x) => MathF.Floor(x);

        public static float ceil(float x) => MathF.Ceiling(x);

        // Halves round to the nearest even number (System.Math.Round).
        public static float round(float x) => MathF.Round(x);

        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float sqrt(float x) => MathF.Sqrt(x);

        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;

        public static float lengthsq(float2 x) => dot(x, x);
        public static float length(float2 x) => sqrt(dot(x, x));
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float distance(float3 x, float3 y) => length(y - x);

        public static float2 normalize(float2 x) => x * (1f / length(x));

        /// <summary>Picks b where c is true and a where it is false, per component.</summary>
        public static float2 select(float2 a, float2 b, bool c) => c ? b : a;

        public static bool all(bool2 x) => x.x && x.y;

        public static bool any(bool2 x) => x.x || x.y;
    }
}
