using System;

namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// A weather state: time of day and the strength of wind, rain and thunder.
    /// </summary>
    [Serializable]
    public struct AtmosphereCondition
    {
        public float time;
        public float wind;
        public float rain;
        public float thunder;

        public AtmosphereCondition(float time, float wind, float rain, float thunder)
        {
            this.time = time;
            this.wind = wind;
            this.rain = rain;
            this.thunder = thunder;
        }

        /// <summary>
        /// Component-wise blend; t = 0 gives a, t = 1 gives b.
        /// </summary>
        public static AtmosphereCondition Lerp(AtmosphereCondition a, AtmosphereCondition b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new AtmosphereCondition(a.time + (b.time - a.time) * t,
                                           a.wind + (b.wind - a.wind) * t,
                                           a.rain + (b.rain - a.rain) * t,
                                           a.thunder + (b.thunder - a.thunder) * t);
        }

        public override string ToString() => $"time {time}, wind {wind}, rain {rain}, thunder {thunder}";
    }
}
