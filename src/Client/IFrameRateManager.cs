/*
 * Requests a higher frame rate, seconds defaulting to 0, and reports the current target.
 */
namespace SongsOfConquest.Client
{
    public interface IFrameRateManager
    {
        void RequestHigherFrameRate(float seconds = 0f);
        int CurrentTargetFrameRate { get; }
    }
}
