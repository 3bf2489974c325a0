/*
 * Links the local game's server side to the channel. SendAll only writes a line with the message
 * type, its size and the client count to the game's activity log. When the channel reports a
 * client disconnect, the client's team slots are freed first and onClientDisconnected is raised
 * afterwards.
 */
using System;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// The local game's server connection.
    /// </summary>
    public class LocalNetworkServer : INetworkServer, IDisposable
    {
        private readonly LocalCommandChannel _channel;
        private readonly NetworkTeamRegistry _teams;
        private readonly LocalGame _game;

        /// <summary>
        /// Messages stay in the process, so no compression is requested.
        /// </summary>
        public bool ShouldCompressMessages => false;

        public Action<int> onClientDisconnected { get; set; }

        public LocalNetworkServer(LocalCommandChannel channel, NetworkTeamRegistry teams, LocalGame game)
        {
            _channel = channel;
            _teams = teams;
            _game = game;
            _channel.OnClientDisconnected += HandleClientDisconnected;
        }

        public void SendAll(NetworkMessage message)
        {
            _game.AddActivity($"Message {message.Type} ({message.Data.Length} bytes) to {_channel.ClientIds.Count} client(s)");
        }

        public void Dispose()
        {
            // Without this, the channel would keep calling this object after it is disposed.
            _channel.OnClientDisconnected -= HandleClientDisconnected;
        }

        private void HandleClientDisconnected(int clientId)
        {
            // Team slots are freed before the event is raised, so listeners already see the
            // client's teams as free.
            _teams.ReleaseClient(clientId);
            onClientDisconnected?.Invoke(clientId);
        }
    }
}
