using UnityEngine;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>Shared colours of the user interface.</summary>
    public static class ColorUtilities
    {
        /// <summary>
        /// Colours showing how dangerous an enemy is, from green (easy) to red (deadly); the lit
        /// variants are brighter for highlighted elements. Unknown is a neutral grey.
        /// </summary>
        public static class ThreatLevelColors
        {
            public static readonly Color Green = new Color(0.36f, 0.66f, 0.27f, 1f);
            public static readonly Color GreenLit = new Color(0.55f, 0.85f, 0.42f, 1f);
            public static readonly Color Yellow = new Color(0.85f, 0.74f, 0.24f, 1f);
            public static readonly Color YellowLit = new Color(1f, 0.91f, 0.42f, 1f);
            public static readonly Color Orange = new Color(0.86f, 0.48f, 0.18f, 1f);
            public static readonly Color OrangeLit = new Color(1f, 0.66f, 0.35f, 1f);
            public static readonly Color Red = new Color(0.76f, 0.2f, 0.17f, 1f);
            public static readonly Color RedLit = new Color(0.96f, 0.37f, 0.32f, 1f);
            public static readonly Color Unknown = new Color(0.6f, 0.6f, 0.6f, 1f);
        }
    }
}
