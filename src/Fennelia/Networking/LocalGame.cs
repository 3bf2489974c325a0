/*
 * Represents an offline game hosted inside this process; its server and client sides are attached
 * once their containers are built. Player joins and leaves from the player registry are forwarded
 * to this class's events and written to a timestamped activity log that holds at most 50 lines.
 * The hosting side can be removed in two ways: DisposeServer clears it on purpose, while the
 * channel's server-changed event catches a server that went away without that call and reports a
 * disconnect. Dispose only unsubscribes from the registry and the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games;

namespace Fennelia.Networking
{
    /// <summary>
    /// An offline game hosted by this process: the server and the local client talk through the
    /// LocalCommandChannel.
    /// </summary>
    public class LocalGame : IGame, IDisposable
    {
        /// <summary>
        /// When the 51st line is added, the oldest line is dropped.
        /// </summary>
        private const int ActivityLogLength = 50;

        private readonly LocalCommandChannel _channel;
        private readonly NetworkPlayerRegistry _players;
        private readonly List<string> _activityLog = new List<string>();
        private IServer _server;
        private IClient _client;
        /// <summary>
        /// Set during DisposeServer, so that if the channel reports the change while unregistering,
        /// HandleChannelServerChanged ignores it.
        /// </summary>
        private bool _isDisposingServer;

        public IClient client => _client;
        public IServer server => _server;
        public bool isHosting => _server != null;
        public bool isOnline => false;
        public IGameProperties properties { get; }
        public NetworkRegion region => NetworkRegion.Auto;
        public string gameCode { get; }

        public Action<string, string> onGameDisconnected { get; set; }
        public Action<INetworkPlayer> onPlayerJoined { get; set; }
        public Action<INetworkPlayer> onPlayerLeft { get; set; }
        public Action<IServer> OnServerChanged { get; set; }

        public LocalGame(LocalCommandChannel channel, NetworkPlayerRegistry players)
        {
            _channel = channel;
            _players = players;
            // Next's upper bound is exclusive, so the suffix is always six digits from 100000 to
            // 999998, as in "LOCAL482913".
            gameCode = "LOCAL" + new Random().Next(100000, 999999);
            // The game id is a GUID written as 32 hex digits, and maxPlayers starts at the number
            // of team slots.
            properties = new GameProperties(Guid.NewGuid().ToString("N"), NetworkTeamRegistry.TeamSlotCount);

            _players.OnPlayerJoined += HandlePlayerJoined;
            _players.OnPlayerLeft += HandlePlayerLeft;
            _channel.OnServerChanged += HandleChannelServerChanged;
            AddActivity($"Game {gameCode} created");
        }

        /// <summary>
        /// Builds a new array from the registry on each read.
        /// </summary>
        public INetworkPlayer[] AllPlayers => _players.All.Cast<INetworkPlayer>().ToArray();

        public INetworkPlayer GetNetworkPlayer(int clientId)
        {
            return _players.Get(clientId);
        }

        public string[] GetNetworkActivityLog()
        {
            // The copy is taken under the same lock that AddActivity uses, so callers get a
            // snapshot that later additions leave unchanged.
            lock (_activityLog)
            {
                return _activityLog.ToArray();
            }
        }

        /// <summary>
        /// Called by the server side when its container is built.
        /// </summary>
        public void AttachServer(IServer hostingServer)
        {
            _server = hostingServer;
            AddActivity("Server attached");
            OnServerChanged?.Invoke(_server);
        }

        /// <summary>
        /// Called by the local client side when its container is built.
        /// </summary>
        public void AttachClient(IClient localClient)
        {
            _client = localClient;
            AddActivity($"Client {localClient.ClientID} attached");
        }

        public void DisposeServer()
        {
            if (_server == null)
            {
                return;
            }

            // Kept so the server's command processor can still be unregistered after the field is
            // cleared.
            IServer disposed = _server;
            _isDisposingServer = true;
            try
            {
                // Cleared before unregistering, so the field already reads null when the channel
                // reacts; that also makes HandleChannelServerChanged return early.
                _server = null;
                _channel.UnregisterServer(disposed.Commands);
            }
            finally
            {
                // Reset in finally, so a throwing unregister does not leave later server losses
                // ignored.
                _isDisposingServer = false;
            }

            AddActivity("Server disposed");
            OnServerChanged?.Invoke(null);
        }

        public void Dispose()
        {
            _players.OnPlayerJoined -= HandlePlayerJoined;
            _players.OnPlayerLeft -= HandlePlayerLeft;
            _channel.OnServerChanged -= HandleChannelServerChanged;
        }

        /// <summary>
        /// Adds a line to the activity log, dropping the oldest when it is full.
        /// </summary>
        public void AddActivity(string activity)
        {
            lock (_activityLog)
            {
                _activityLog.Add($"{DateTime.UtcNow:HH:mm:ss.fff} {activity}");
                if (_activityLog.Count > ActivityLogLength)
                {
                    // RemoveAt(0) shifts every remaining entry down by one, which keeps the oldest
                    // line at index 0.
                    _activityLog.RemoveAt(0);
                }
            }
        }

        private void HandlePlayerJoined(NetworkPlayer player)
        {
            AddActivity($"Player {player.ClientID} joined");
            onPlayerJoined?.Invoke(player);
        }

        private void HandlePlayerLeft(NetworkPlayer player)
        {
            AddActivity($"Player {player.ClientID} left");
            onPlayerLeft?.Invoke(player);
        }

        private void HandleChannelServerChanged()
        {
            // A server that goes away without DisposeServer means the local client lost the game.
            if (_channel.HasServer || _isDisposingServer || _server == null)
            {
                return;
            }

            // Cleared first, so a repeated channel event finds _server null and reports the loss
            // only once.
            _server = null;
            AddActivity("Server lost");
            OnServerChanged?.Invoke(null);
            onGameDisconnected?.Invoke("ServerLost", "The hosting side of the local game was shut down.");
        }
    }
}
