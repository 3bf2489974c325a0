using System;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// The art's pixel grid and the current screen size. Art is drawn at PixelsPerUnit pixels per
    /// world unit for a screen NativeHeight pixels tall.
    /// </summary>
    public static class DisplayInformation
    {
        /// <summary>The art's pixel grid, set up when the display is installed.</summary>
        [Serializable]
        public class Settings
        {
            public int NativeHeight = 1080;
            public float PixelsPerUnit = 100f;
        }

        public static int NativeHeight { get; set; } = 1080;

        public static float PixelsPerUnit { get; set; } = 100f;

        public static int Width { get; set; }

        public static int Height { get; set; }

        /// <summary>Raised after a new screen resolution has been applied.</summary>
        public static Action OnResolutionChanged { get; set; }

        /// <summary>The position moved onto the art's pixel grid, so sprites are not drawn between pixels.</summary>
        public static Vector3 MakePixelPerfect(Vector3 position)
        {
            if (PixelsPerUnit <= 0f)
            {
                return position;
            }

            return new Vector3(
                Mathf.Round(position.x * PixelsPerUnit) / PixelsPerUnit,
                Mathf.Round(position.y * PixelsPerUnit) / PixelsPerUnit,
                Mathf.Round(position.z * PixelsPerUnit) / PixelsPerUnit);
        }
    }
}
