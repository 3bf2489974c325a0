/*
 * Analytics contract for reporting that a networked game has ended.
 */
using Fennelia.Networking;

namespace Analytics.Events
{
    public interface INetworkEvents
    {
        void GameEnded(IGame game);
    }
}
