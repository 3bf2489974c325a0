using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>The engine's screen.</summary>
    public class UnityScreen : IScreen
    {
        public int Width => Screen.width;

        public int Height => Screen.height;

        public bool IsFullscreen => Screen.fullScreen;

        /// <summary>The refresh rate is left to the display; only size and mode are applied.</summary>
        public void SetResolution(int width, int height, FullScreenMode mode, RefreshRate refreshRate)
        {
            Screen.SetResolution(width, height, mode);
        }
    }
}
