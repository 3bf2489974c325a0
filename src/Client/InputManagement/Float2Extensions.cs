using Unity.Mathematics;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>Vector helpers for stick directions.</summary>
    public static class Float2Extensions
    {
        /// <summary>The vector rotated counter-clockwise by the angle in degrees.</summary>
        public static float2 RotateBy(this float2 v, float degrees)
        {
            float radians = degrees * math.PI / 180f;
            float cos = math.cos(radians);
            float sin = math.sin(radians);
            return new float2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }
    }
}
