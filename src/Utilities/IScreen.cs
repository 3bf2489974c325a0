/*
 * Reads the game window's current size and fullscreen flag, and asks for a new size, mode and
 * refresh rate.
 */
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>The game window's size and mode.</summary>
    public interface IScreen
    {
        int Width { get; }
        int Height { get; }
        bool IsFullscreen { get; }

        void SetResolution(int width, int height, FullScreenMode mode, RefreshRate refreshRate);
    }
}
