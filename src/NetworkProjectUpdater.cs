/*
 * Services the Photon network manager from a System.Threading.Timer and applies protocol settings
 * from game config, once at start and again on every config change. It can also pause servicing to
 * simulate a client timeout. The timer callback runs on a thread-pool thread while Tick runs on
 * Unity's main thread, so the timeout flag they share is read and written under a lock. Initialize
 * must run before Dispose, which stops the timer and unsubscribes from config changes.
 */
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Photon;
using System;
using System.Threading;
using Zenject;

namespace SongsOfConquest {
    public class NetworkProjectUpdater : INetworkProjectUpdater, IInitializable, IDisposable, ITickable {
        /// <summary>
        /// Static, so one simulated timeout pauses servicing for every instance.
        /// </summary>
        private static bool _isOnSimulatedTimeout = false;
        private static float _simulatedTimeoutTimer = 0.0f;
        private static object _simulationLock = new object();

        private static bool IsOnSimulatedTimeout {
            get {
                lock (_simulationLock)
                {
                    return _isOnSimulatedTimeout;
                }
            }

            set {
                lock (_simulationLock)
                {
                    _isOnSimulatedTimeout = value;
                }
            }
        }

        private readonly IGameConfig _gameConfig;
        private readonly PhotonNetworkManager _manager;
        private Timer _networkTimer;

        [Inject]
        public NetworkProjectUpdater(IGameConfig gameConfig, PhotonNetworkManager manager) {
            _gameConfig = gameConfig;
            _manager = manager;
        }

        public void Initialize() {
            // A due time of 0 services immediately, then repeats every UpdateFrequencyMs. The
            // manager is passed as timer state because the callback is static.
            _networkTimer = new Timer(UpdatePhotonNetworkTask, _manager, 0, _manager.UpdateFrequencyMs);

            _gameConfig.OnChanged += HandleGameConfigChanged;
            // Applies the current settings once, since OnChanged only fires on later changes.
            HandleGameConfigChanged();
        }

        public void Tick() {
            if (IsOnSimulatedTimeout) {
                // Counts down in frame time; servicing resumes on the next timer tick after the
                // first Tick that reaches zero.
                _simulatedTimeoutTimer -= UnityEngine.Time.deltaTime;

                if (_simulatedTimeoutTimer <= 0.0f) {
                    IsOnSimulatedTimeout = false;
                }
            }
        }

        private static void UpdatePhotonNetworkTask(object timerState) {
            if (IsOnSimulatedTimeout) {
                return;
            }

            if (timerState is PhotonNetworkManager manager) {
                manager.Service();
            }
        }

        public void Dispose() {
            _networkTimer.Dispose();

            _gameConfig.OnChanged -= HandleGameConfigChanged;
        }

        private void HandleGameConfigChanged() {
            ProtocolSettings networkProtocolSettings = new ProtocolSettings();
            // The protocol name is parsed case-insensitively and defaults to TCP; Enum.Parse
            // throws on a name that NetworkProtocol lacks.
            networkProtocolSettings.Protocol = Enum.Parse<NetworkProtocol>(_gameConfig.GetValue("networking.protocol", "TCP"), true);
            networkProtocolSettings.UseAlternativePorts = _gameConfig.GetValue("networking.useAlternativePorts", false);
            networkProtocolSettings.TimePingInterval = _gameConfig.GetValue("networking.timePingInterval", 1000);

            _manager.SwitchProtocol(networkProtocolSettings);
        }

        public void SimulateClientTimeout(float seconds) {
            _simulatedTimeoutTimer = seconds;
            IsOnSimulatedTimeout = true;
        }
    }
}
