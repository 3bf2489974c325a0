using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// A client's player manager; its LocalPlayer is that client's own player.
    /// </summary>
    public class ClientPlayerManager : PlayerManager, IClientPlayerManager
    {
        public ClientPlayerManager(NetworkPlayerRegistry registry, IClientCommandProcessor client) : base(registry, client)
        {
        }
    }
}
