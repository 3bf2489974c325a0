using UnityEngine;

namespace Fennelia.Utilities.Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Angle in degrees (0 to 360) turning from one direction to the other around the axis;
        /// both are first flattened onto the plane across the axis. Forward to right around up is 90.
        /// </summary>
        public static float Get360Angle(Vector3 from, Vector3 to, Vector3 axis)
        {
            var n = Normalize(axis);
            var a = Flatten(from, n);
            var b = Flatten(to, n);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z;
            // Cross product a x b, projected on the axis, gives the sine with its sign.
            float cx = a.y * b.z - a.z * b.y;
            float cy = a.z * b.x - a.x * b.z;
            float cz = a.x * b.y - a.y * b.x;
            float sin = cx * n.x + cy * n.y + cz * n.z;
            float angle = (float)(System.Math.Atan2(sin, dot) * 180.0 / System.Math.PI);
            return angle < 0f ? angle + 360f : angle;
        }

        private static Vector3 Flatten(Vector3 v, Vector3 n)
        {
            float d = v.x * n.x + v.y * n.y + v.z * n.z;
            return new Vector3(v.x - n.x * d, v.y - n.y * d, v.z - n.z * d);
        }

        private static Vector3 Normalize(Vector3 v)
        {
            float length = (float)System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return length > 0f ? new Vector3(v.x / length, v.y / length, v.z / length) : new Vector3(0f, 1f, 0f);
        }
    }
}
