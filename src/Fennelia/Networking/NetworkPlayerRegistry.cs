/*
 * Keeps a player list that mirrors the clients of a LocalCommandChannel. The constructor seeds it
 * from the clients already connected. Connect and disconnect events then add or remove entries and
 * raise OnPlayerJoined or OnPlayerLeft. The list keeps arrival order. The host is not stored but
 * read from the channel's master client. Dispose detaches the registry from the channel's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// The players of the local session: one per client connected to the command channel, in
    /// order of connection. The first one hosts the session.
    /// </summary>
    public class NetworkPlayerRegistry : IDisposable
    {
        private readonly LocalCommandChannel _channel;
        private readonly List<NetworkPlayer> _players = new List<NetworkPlayer>();

        public Action<NetworkPlayer> OnPlayerJoined { get; set; }
        public Action<NetworkPlayer> OnPlayerLeft { get; set; }

        public NetworkPlayerRegistry(LocalCommandChannel channel)
        {
            _channel = channel;

            // Seeding runs before the subscriptions. A later connect event for a seeded client is
            // dropped by the duplicate check in HandleClientConnected.
            foreach (int clientId in _channel.ClientIds)
            {
                _players.Add(CreatePlayer(clientId));
            }

            _channel.OnClientConnected += HandleClientConnected;
            _channel.OnClientDisconnected += HandleClientDisconnected;
        }

        public int HostClientId => _channel.MasterClientId;

        public IReadOnlyList<NetworkPlayer> All => _players;

        public NetworkPlayer Get(int clientId)
        {
            // Returns null when no player has that client id. HandleClientConnected and
            // HandleClientDisconnected rely on this null.
            return _players.FirstOrDefault(p => p.ClientID == clientId);
        }

        public void Dispose()
        {
            _channel.OnClientConnected -= HandleClientConnected;
            _channel.OnClientDisconnected -= HandleClientDisconnected;
        }

        private NetworkPlayer CreatePlayer(int clientId)
        {
            // The default name comes from the id: client 3 becomes "Player 3". userID starts as
            // null.
            return new NetworkPlayer(this, clientId, $"Player {clientId}", null);
        }

        private void HandleClientConnected(int clientId)
        {
            if (Get(clientId) != null)
            {
                return;
            }

            NetworkPlayer player = CreatePlayer(clientId);
            _players.Add(player);
            // Raised only after the player is in the list, so handlers already find it through Get
            // and All.
            OnPlayerJoined?.Invoke(player);
        }

        private void HandleClientDisconnected(int clientId)
        {
            NetworkPlayer player = Get(clientId);
            if (player == null)
            {
                return;
            }

            // The player is removed before OnPlayerLeft fires, so handlers already see All without
            // it.
            _players.Remove(player);
            OnPlayerLeft?.Invoke(player);
        }
    }
}
