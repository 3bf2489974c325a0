using System;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.Networking.Photon
{
    /// <summary>
    /// The game's network manager; the online service is not available, so every game is a local one.
    /// </summary>
    public class PhotonNetworkManager : ILavaNetManager, INetworkManager
    {
        private const int RecentErrorCount = 10;

        private readonly LocalGame _game;
        private readonly List<string> _recentErrors = new List<string>();

        /// <summary>Milliseconds between two Service() calls.</summary>
        public int UpdateFrequencyMs { get; } = 50;

        public Action<string> onLog { get; set; }

        public IGame currentGame => _game;

        public PhotonNetworkManager(LocalGame game)
        {
            _game = game;
        }

        public string[] recentErrors
        {
            get
            {
                lock (_recentErrors)
                {
                    return _recentErrors.ToArray();
                }
            }
        }

        public void Service()
        {
            // A local game has no connection to keep alive or messages to pump.
        }

        public void SwitchProtocol(ProtocolSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            Log($"Protocol set to {settings}");
        }

        /// <summary>
        /// A local game cannot lose its connection; reconnecting succeeds while the local client
        /// is still part of the game.
        /// </summary>
        public Async<ConnectionResult> Reconnect()
        {
            bool connected = _game.client != null;
            ConnectionResult result = connected
                ? new ConnectionResult(true, "Reconnected to the local game.")
                : new ConnectionResult(false, "No local client is attached to the game.");

            if (!result.success)
            {
                AddError(result.message);
            }

            Log(result.message);
            return Async<ConnectionResult>.MakePrecompleted(result);
        }

        private void Log(string message)
        {
            onLog?.Invoke(message);
        }

        private void AddError(string error)
        {
            lock (_recentErrors)
            {
                _recentErrors.Add(error);
                if (_recentErrors.Count > RecentErrorCount)
                {
                    _recentErrors.RemoveAt(0);
                }
            }
        }
    }
}
