// Stand-in for the game engine's UnityEngine API: screen size and display mode, settable by the host.
namespace UnityEngine {
    public static class Screen {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static bool fullScreen { get; set; }

        /// <summary>
        /// Only the current size at a fixed 60 Hz is listed; Unity lists every supported display
        /// mode.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }
}
