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

        public override string ToString() => $"time {time}, wind {wind}, rain {rain}, thunder {thunder}";
    }
}
