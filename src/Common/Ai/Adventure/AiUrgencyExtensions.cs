/*
 * Maps each urgency level to a fixed score threshold: Low 0.0, Medium 0.5, Critical 0.9. Any other
 * enum value throws ArgumentOutOfRangeException.
 */
using System;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public static class AiUrgencyExtensions
    {
        public static float GetThreshold(this AiUrgency urgency)
        {
            return urgency switch
            {
                AiUrgency.Low => 0.0f,
                AiUrgency.Medium => 0.5f,
                AiUrgency.Critical => 0.9f,
                _ => throw new ArgumentOutOfRangeException(nameof(urgency), urgency, "Has no threshold value associated with it")
            };
        }
    }
}
