using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Utilities
{
    /// <summary>Finds the camera the player looks through and the brain that drives it.</summary>
    public interface ICameraLookup
    {
        /// <summary>The main camera; null when the scene has none.</summary>
        ICamera GetBrainCamera();

        /// <summary>The brain of the main camera; null when the scene has no main camera.</summary>
        CameraBrain GetBrain();
    }
}
