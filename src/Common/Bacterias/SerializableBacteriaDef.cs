using System;
using UnityEngine;

namespace SongsOfConquest.Common.Bacterias
{
    /// <summary>
    /// Defines a bacteria.
    /// Includes a type designator which is meant to turn into logic for the bacteria.
    /// Includes a length for time-based bacterias.
    /// </summary>
    [Serializable]
    public struct SerializableBacteriaDef
    {
        public BacteriaTypes BacteriaType;
        [SerializeField]
        private BacteriaDuration Duration;
        public BacteriaDuration GetDuration()
        {
            return Duration.Copy();
        }
        public void SetDuration(BacteriaDuration duration)
        {
            Duration = duration;
        }
        public BacteriaDurationType DurationType => Duration.Type;
        public int DurationLength => Duration.Duration;
    }
}
