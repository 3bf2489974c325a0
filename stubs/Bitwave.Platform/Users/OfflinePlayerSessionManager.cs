// Stand-in for the platform layer's play-session reporting, offline: the count is kept here and reported nowhere.
namespace Bitwave.Platform
{
    public class OfflinePlayerSessionManager : IPlayerSessionManager
    {
        public int OffNetworkPlayerCount { get; private set; }

        public void SetOffNetworkPlayerCount(int count)
        {
            OffNetworkPlayerCount = count;
        }
    }
}
