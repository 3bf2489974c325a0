using UnityEngine;

namespace SongsOfConquest.Client.Menu.PixelPerfect
{
    /// <summary>The display mode: full screen or windowed, the resolution, and the resolutions offered.</summary>
    public interface IDisplayManager
    {
        bool Fullscreen { get; set; }
        bool AllowWindowed { get; }
        void SetResolution(Resolution resolution);
        Resolution[] GetAvailableResolutions();
        Resolution[] GetAvailableWindowedResolutions();
        Resolution[] GetAvailableFullscreenResolutions();

        /// <summary>What the manager did, for bug reports.</summary>
        string GetLog();
    }
}
