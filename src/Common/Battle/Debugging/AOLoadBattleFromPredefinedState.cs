/*
 * Loads a battle directly from a ready-made battle state instead of going through normal
 * matchmaking. The constructor pulls the battle facades out of the game's server and client
 * contexts. Start reports initial progress and hands the same state to both facades. It then loads
 * the battle scene behind a loading screen, binding the game, battle mode and hotseat location
 * into the scene container. When the load finishes, the code drives the server through setup and
 * troop syncing until the battle is shown. Stop abandons the game back to a main menu.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle.Debugging
{
    public class AOLoadBattleFromPredefinedState : IAsyncOperation
    {
        /// <summary>
        /// Holds the battle state to load; BattleStateDebugger binds an instance of it, filled from
        /// a decoded file, into the container that builds this operation.
        /// </summary>
        public class Settings
        {
            public BattleState State;
        }

        private readonly Settings _settings;
        private readonly IMenuSystem _menuSystem;
        private readonly NetworkLocation _networkLocation;
        private readonly IServerBattleFacade _serverBattleFacade;
        private readonly IClientBattleFacade _clientBattleFacade;
        private readonly IGame _game;

        public AOLoadBattleFromPredefinedState(
            IMenuSystem menuSystem,
            Settings settings,
            IGame game)
        {
            _menuSystem = menuSystem;
            _settings = settings;
            _game = game;
            // Both facades are resolved here from the game's server and client contexts, so those
            // contexts must already exist when this operation is constructed.
            _serverBattleFacade = _game.server.Context.GetInstance<IServerBattleFacade>();
            _clientBattleFacade = _game.client.Context.GetInstance<IClientBattleFacade>();
            // Set only here to Hotseat, so the check in Stop resolves to the Root main menu.
            _networkLocation = NetworkLocation.Hotseat;
        }

        public System.Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            OnProgress?.SafeInvoke(new OnProgressPayload
            {
                ProgressPercent = 0.0f,
                LoadingText = "Common/Sync/Battle"
            });

            StartWithState(_settings.State);
        }

        private void StartWithState(IBattleState state)
        {
            // The same state object goes to the client facade and then to the server facade before
            // the battle scene starts loading.
            _clientBattleFacade.ReplaceState(state, false);
            _serverBattleFacade.ReplaceState(state, false);

            _menuSystem.SceneLoader.Load(SceneType.Battle,
                    new SceneLoaderOptions
                    {
                        UseLoadingScreen = true
                    },
                    container =>
                    {
                        // Runs inside the scene's container setup, which happens before the
                        // post-load steps below issue server commands.
                        _game.client.Commands.SetProcessingMode(CommandProcessingMode.Immediate);

                        container.Bind<IGame>().FromInstance(_game).AsSingle();
                        container.Bind<GameMode>().FromInstance(GameMode.Battle).AsSingle();
                        container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Hotseat).AsSingle();
                    })
                .Wait(() =>
                {
                    // Once the scene has loaded, progress moves to half and the server steps run
                    // in a fixed order: setup callbacks, one position update request per troop,
                    // the battle start response, then the broadcast show-battle response.
                    OnProgress?.SafeInvoke(new OnProgressPayload
                    {
                        ProgressPercent = 0.5f,
                        LoadingText = "Common/Sync/Battle"
                    });

                    _serverBattleFacade.OnSetup?.SafeInvoke();

                    //sync all troops positions
                    foreach (var troop in _serverBattleFacade.Troops.All)
                    {
                        _game.server.Commands.ProcessServerRequest(
                            new UpdateBattlePositionBacteriasCommand.Request(troop.Id)
                        );
                    }

                    _game.server.Commands.ProcessServerResponse(
                        new StartBattleCommand.Response()
                    );

                    // The show response carries the state's location and the attacker and defender
                    // commander ids read from the server facade, and is broadcast rather than sent
                    // to one recipient.
                    _game.server.Commands.ProcessServerResponse(
                        new ShowBattleCommand.Response(
                            state.Location,
                            _serverBattleFacade.Commanders.Attacker.Id,
                            _serverBattleFacade.Commanders.Defender.Id
                        ),
                        ResponseProcessType.Broadcast
                    );
                });
        }

        public void Stop()
        {
            _menuSystem.AbandonGame(_game, _networkLocation == NetworkLocation.Online ? MainMenuSceneType.Online : MainMenuSceneType.Root);
        }
    }
}
