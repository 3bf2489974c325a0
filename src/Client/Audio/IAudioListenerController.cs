using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Audio
{
    /// <summary>Places the listener of the game's sound: it follows a transform, or stays put.</summary>
    public interface IAudioListenerController
    {
        /// <summary>The transform the listener follows; null to stop following.</summary>
        void SetFollowTransform(ITransform follow);
    }
}
