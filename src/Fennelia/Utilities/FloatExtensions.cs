using System;

namespace Fennelia.Utilities
{
    public static class FloatExtensions
    {
        /// <summary>Whether two values are equal up to float rounding (relative to their size, at least 1e-6).</summary>
        public static bool NearlyEquals(this float a, float b)
        {
            if (a == b)
            {
                return true;
            }

            float scale = Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
            return Math.Abs(a - b) <= 1e-6f * scale;
        }
    }
}
