// Stand-in for the platform layer's play-session reporting.
namespace Bitwave.Platform
{
    public interface IPlayerSessionManager
    {
        /// <summary>How many players in the session are not on a platform network.</summary>
        void SetOffNetworkPlayerCount(int count);
    }
}
