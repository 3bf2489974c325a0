using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Easing curves mapping 0..1 to 0..1 (input is clamped to 0..1). Each starts at 0 and ends
    /// at 1; they differ in how they get there.
    /// </summary>
    public static class Curves
    {
        public enum Type
        {
            Linear,
            /// <summary>Slow start, sharp rise at the end (2^(10(t-1))).</summary>
            Exponential,
            /// <summary>Fast start, slowing down: 1-(1-t)^2.</summary>
            EaseOutQuad,
            /// <summary>Display gamma: t^(1/2.2), rising quickly then flattening.</summary>
            Gamma,
            /// <summary>Very fast start, long flat end: 1-(1-t)^5.</summary>
            QuintEaseOut,
        }

        public static float Evaluate(float t, Type curve)
        {
            t = Clamp01(t);
            switch (curve)
            {
                case Type.Exponential:
                    return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * (t - 1.0));
                case Type.EaseOutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Type.Gamma:
                    return (float)Math.Pow(t, 1.0 / 2.2);
                case Type.QuintEaseOut:
                    return 1f - (float)Math.Pow(1f - t, 5);
                default:
                    return t;
            }
        }

        private static float Clamp01(float t) => t < 0f ? 0f : (t > 1f ? 1f : t);

        /// <summary>1-(1-t)^3: fast start, slowing to the end.</summary>
        public static class CubicEaseOut
        {
            public static float Evaluate(float t)
            {
                t = Clamp01(t);
                float inverse = 1f - t;
                return 1f - inverse * inverse * inverse;
            }
        }

        /// <summary>Slow start and end, fastest in the middle (cubic).</summary>
        public static class CubicEaseInOut
        {
            public static float Evaluate(float t)
            {
                t = Clamp01(t);
                if (t < 0.5f)
                {
                    return 4f * t * t * t;
                }

                float f = -2f * t + 2f;
                return 1f - f * f * f / 2f;
            }
        }

        /// <summary>Slow start and end along half a cosine wave.</summary>
        public static class SineEaseInOut
        {
            public static float Evaluate(float t)
            {
                t = Clamp01(t);
                return (float)(-(Math.Cos(Math.PI * t) - 1.0) / 2.0);
            }
        }
    }
}
