using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>Resolutions the player can choose, best first.</summary>
    public interface IResolutionRetriever
    {
        Resolution[] FullscreenResolutions();

        /// <summary>Window sizes that fit on the display.</summary>
        Resolution[] WindowedResolutions();
    }
}
