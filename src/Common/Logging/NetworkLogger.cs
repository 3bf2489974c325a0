/*
 * Forwards each message raised by the network manager's onLog event to the general log at Info
 * level, prefixed with "NetworkManager: ". Initialize subscribes and Dispose unsubscribes, so
 * messages are logged only between those two calls.
 */
using System;
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Logging
{
    public class NetworkLogger : IInitializable, IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly ILog _log;

        public NetworkLogger(INetworkManager networkManager, ILog log)
        {
            _networkManager = networkManager;
            _log = log;
        }

        public void Initialize()
        {
            _networkManager.onLog += HandleNetworkLog;
        }

        public void Dispose()
        {
            _networkManager.onLog -= HandleNetworkLog;
        }

        private void HandleNetworkLog(string message)
        {
            _log.Info($"NetworkManager: {message}");
        }
    }
}
