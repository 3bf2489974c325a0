using System;
using System.Linq;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// Player manager over the session's player registry, for the server or for one client.
    /// On a client, LocalPlayer is that client's player; on the server it is the host's.
    /// </summary>
    public abstract class PlayerManager : IPlayerManager, IDisposable
    {
        private readonly NetworkPlayerRegistry _registry;
        private readonly IClientCommandProcessor _client;

        public Action<IPlayer> OnPlayerDisconnected { get; set; }

        protected PlayerManager(NetworkPlayerRegistry registry, IClientCommandProcessor client)
        {
            _registry = registry;
            _client = client;
            _registry.OnPlayerLeft += HandlePlayerLeft;
        }

        public IPlayer LocalPlayer => _registry.Get(_client?.ClientID ?? _registry.HostClientId);

        public IPlayer[] All => _registry.All.Cast<IPlayer>().ToArray();

        public IPlayer Get(int clientId)
        {
            return _registry.Get(clientId);
        }

        public void Dispose()
        {
            _registry.OnPlayerLeft -= HandlePlayerLeft;
        }

        private void HandlePlayerLeft(NetworkPlayer player)
        {
            OnPlayerDisconnected?.Invoke(player);
        }
    }
}
