/*
 * Analytics contract for reporting a disconnect with its reason, errors and recent activity, and a
 * reconnect.
 */
using Fennelia.Networking;

namespace Analytics.Events
{
    public interface IDisconnectEvent
    {
        void Disconnected(IGame game, 
            string reason, 
            string debugMessage, 
            string[] errors, 
            string[] activity);
        void Reconnected(string source);
    }
}
