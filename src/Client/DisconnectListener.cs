/*
 * Subscribes to game connection events to handle a local disconnect and remote players joining or
 * leaving. On a local disconnect it logs, reports the event and waits one second. It then picks a
 * path: an adventure reconnect prompt if the adventure menu exists and the game has started, a
 * battle reconnect prompt if a battle is active, or otherwise an error popup that returns to the
 * main menu. Each prompt retries through Reconnect, which reconnects the network, rejoins a free
 * human team and resyncs state. After four failed attempts it falls back to the popup. A remote
 * join or leave recounts the off-network players for the session manager.
 */
using Analytics.Events;
using Bitwave.Platform;
using Fennelia.Networking;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public class DisconnectListener : IInitializable, System.IDisposable
    {
        private readonly IGame _game;
        private readonly IMenuSystemManager _menuSystemManager;
        
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ILog _log;
        private readonly IDisconnectEvent _disconnectEvent;
        private readonly INetworkManager _networkManager;
        private readonly IClientTeamManager _clientTeamManager;
        private readonly IAsyncTaskProcessor _asyncTaskProcessor;
        private readonly IUserRelationshipManager _userRelationshipManager;
        private readonly IPlatformUtility _platformUtility;
        private readonly IPlayerSessionManager _playerSessionManager;

        [Inject]
        public DisconnectListener(IGame game,
                                  IMenuSystemManager menuSystemManager,
                                  ILocalizationHandler localizationHandler,
                                  ILog log,
                                  IDisconnectEvent disconnectEvent,
                                  INetworkManager networkManager,
                                  IClientTeamManager clientTeamManager,
                                  IAsyncTaskProcessor asyncTaskProcessor,
                                  IUserRelationshipManager userRelationshipManager,
                                  IPlayerSessionManager playerSessionManager,
                                  IPlatformUtility platformUtility)
        {
            _game = game;
            _menuSystemManager = menuSystemManager;
            _localizationHandler = localizationHandler;
            _log = log;
            _disconnectEvent = disconnectEvent;
            _networkManager = networkManager;
            _clientTeamManager = clientTeamManager;
            _asyncTaskProcessor = asyncTaskProcessor;
            _userRelationshipManager = userRelationshipManager;
            _playerSessionManager = playerSessionManager;
            _platformUtility = platformUtility;
        }

        /// <summary>
        /// These subscriptions are undone in Dispose with the same handler methods, so the two
        /// calls must stay paired.
        /// </summary>
        public void Initialize()
        {
            _game.onGameDisconnected += HandleLocalPlayerDisconnected;

            _game.onPlayerJoined += HandleRemotePlayerJoined;

            _game.onPlayerLeft += HandleRemotePlayerDisconnected;
        }

        public void Dispose()
        {
            _game.onGameDisconnected -= HandleLocalPlayerDisconnected;
            _game.onPlayerJoined -= HandleRemotePlayerJoined;
            _game.onPlayerLeft -= HandleRemotePlayerDisconnected;
        }

        /// <summary>
        /// This is the only entry into the reconnect flow, and it always starts at attempt 1.
        /// </summary>
        private void HandleLocalPlayerDisconnected(string cause, string debugMessage)
        {
            TryReconnect(cause, debugMessage);
        }

        /// <summary>
        /// A leaving player is unregistered from the relationship manager by its parsed platform ID
        /// and then passed as excluded to the recount, so it is not counted as an off-network
        /// player.
        /// </summary>
        private void HandleRemotePlayerDisconnected(INetworkPlayer player)
        {
            // The local client's own departure is skipped here.
            if (player.id == _game.client.ClientID) {
                return;
            }

            Debug.Log(string.Format("[DisconnectListener] Unregistering user {0}", player.id));
            _log.Info(string.Format("[DisconnectListener] Unregistering user {0}", player.id), LogCategory.Local);

            // It seems odd here that networking uses 'userId' to mean what we usually call remote ID, but the networking layer
            // uses such to mean the ID of the player within a session being played, versus what we call a userID.
            var remoteUserID = _platformUtility.TryParseFromString(player.userID);
            _userRelationshipManager.UnregisterUser(remoteUserID);

            HandlePlayerCountChanged(player);

            // Only the host resets the handshake; without this, the lobby would stay in
            // Handshaking with a client that has gone.
            if (_game.isHosting) {
                var lobbyFacade = _game.client.Context.GetInstance<ICommonLobbyFacade>();

                if (lobbyFacade.HandshakeState == LobbyHandshakeState.Handshaking && player.id == lobbyFacade.HandshakingClient) {
                    _log.Info(string.Format("[DisconnectListener] Client {0} disconnected during handshake. Resetting the handshake state for other players.", player.id), LogCategory.Local);
                    _game.client.Commands.SendRequest(new SetHandshakeStateLobbyCommand.Request(LobbyHandshakeState.None, -1));
                }
            }
        }

        private void HandleRemotePlayerJoined(INetworkPlayer player)
        {
            // Just refresh the count.
            HandlePlayerCountChanged(null);
        }

        /// <summary>
        /// Counts the players whose userID parses to an OffNetworkUserID, skipping excludePlayer by
        /// reference, and sets that total on the session manager. For example, with three players
        /// of whom two are off-network and one of those is leaving, the count is 1. Passing null
        /// excludes no player.
        /// </summary>
        private void HandlePlayerCountChanged(INetworkPlayer excludePlayer)
        {
            int numPlayersOff = 0;
            foreach(var p in _game.AllPlayers) {
                if (p != excludePlayer) {
                    // A null userID is parsed as the text "null" instead of being passed on as
                    // null.
                    var userID = p.userID ?? "null";
                    var platformUserID = _platformUtility.TryParseFromString(userID);
                    if (platformUserID is OffNetworkUserID) {
                        ++numPlayersOff;
                    }
                }
            }
            _playerSessionManager.SetOffNetworkPlayerCount(numPlayersOff);
        }

        /// <summary>
        /// With a non-empty cause, the first attempt logs the cause and the network activity log
        /// and raises the Disconnected event. The "Trying to reconnect" log runs on every call. The
        /// path is chosen after a 1 second delay, using the state at that moment.
        /// </summary>
        private void TryReconnect(string cause, string debugMessage, int reconnectAttempt = 1)
        {
            if (!string.IsNullOrEmpty(cause) && reconnectAttempt == 1) {
                _log.Info("Game Disconnected: " + cause, LogCategory.Local);
                var networkActivities = _game.GetNetworkActivityLog();
                _log.Info(string.Join("\n", _game.GetNetworkActivityLog()), LogCategory.Local);
                _disconnectEvent.Disconnected(_game, cause, debugMessage, _networkManager.recentErrors, networkActivities);
            }
            _log.Info("Disconnected with cause:" + cause + ". debugMessage:" + debugMessage + ". Trying to reconnect.", LogCategory.Local);
            _asyncTaskProcessor.Delay(1f, new UnityTime()).Wait(() => {
                var adventureGameStarted = false;
                var battleActive = false;
                // If _game is null, both flags stay false and the popup path is taken.
                if (_game != null) {
                    // A missing facade counts as not started or not active, because of the ?. and
                    // ?? operators.
                    adventureGameStarted = _game.client.Context.GetInstance<IClientAdventureFacade>()?.IsGameStarted ?? false;
                    battleActive = _game.client.Context.GetInstance<IClientBattleFacade>()?.IsBattleActive ?? false;
                }
                // Adventure is checked first, so when the adventure game has started and its menu
                // exists, the adventure prompt is used even if a battle is active.
                if (_menuSystemManager.AdventureMenusystem != null && adventureGameStarted) {
                    ReconnectAdventure(cause, reconnectAttempt);
                }
                else if (battleActive) {
                    ReconnectBattle(cause, reconnectAttempt);
                }
                else {
                    DisconnectWithPopup(cause);
                }
            });
        }

        /// <summary>
        /// Asks through the main menu whether to reconnect. A non-success response abandons to the
        /// main menu. Otherwise it shows a blocking message, runs Reconnect, hides the message and,
        /// on failure, asks again with the attempt number raised by one. Attempts 1 to 4 prompt,
        /// and attempt 5 goes to the popup.
        /// </summary>
        private void ReconnectBattle(string cause, int reconnectAttempt) {

            if (reconnectAttempt >= 5) {
                DisconnectWithPopup(cause);
                return;
            }

            // If Main is null, the ?. operator skips the whole chain including Wait, and the flow
            // ends with no prompt.
            _menuSystemManager.Main?.AskQuestion(_localizationHandler.GetText("Adventure/ReconnectMenu/Title"),
                                                 _localizationHandler.GetText("Adventure/ReconnectMenu/Description"),
                                                 _localizationHandler.GetText("Adventure/ReconnectMenu/Reconnect"),
                                                 _localizationHandler.GetText("Adventure/ReconnectMenu/Leave"))
                                         .Wait(response => {
                                              if (!response.Success) {
                                                  _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
                                                  return;
                                              }

                                              _menuSystemManager.Main?.ShowBlockingMessage(this, _localizationHandler.GetText("Common/ReconnectPopup/Header"), _localizationHandler.GetText("Common/ReconnectPopup/Message"));
                                              Reconnect(cause, reconnectAttempt).Wait(success => {
                                                 _menuSystemManager.Main?.HideBlockingMessage(this);
                                                 if (!success) {
                                                     ReconnectBattle(cause, reconnectAttempt + 1);
                                                 }
                                              });
                                        });
        }

        /// <summary>
        /// This is the adventure counterpart of ReconnectBattle, shown through the adventure menu
        /// system. The two callbacks follow the Leave and Reconnect labels in that order: the first
        /// abandons and the second reconnects. It keeps the same limit of four attempts before the
        /// popup.
        /// </summary>
        private void ReconnectAdventure(string cause, int reconnectAttempt)
        {
            if (reconnectAttempt >= 5) {
                DisconnectWithPopup(cause);
                return;
            }
            _menuSystemManager.AdventureMenusystem?.ShowCustomMessageMenu(_localizationHandler.GetText("Adventure/ReconnectMenu/Title"),
                                                                          _localizationHandler.GetText("Adventure/ReconnectMenu/Description"),
                                                                          _localizationHandler.GetText("Adventure/ReconnectMenu/Leave"),
                                                                          _localizationHandler.GetText("Adventure/ReconnectMenu/Reconnect"),
                                                                          () => {
                                                                              _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
                                                                          }, () =>
                                                                          {
                                                                              _menuSystemManager.Main?.ShowBlockingMessage(this, _localizationHandler.GetText("Common/ReconnectPopup/Header"), _localizationHandler.GetText("Common/ReconnectPopup/Message"));
                                                                              Reconnect(cause, reconnectAttempt).Wait(success => {
                                                                                  _menuSystemManager.Main?.HideBlockingMessage(this);
                                                                                  if (!success) {
                                                                                      ReconnectAdventure(cause, reconnectAttempt + 1);
                                                                                  }
                                                                              });
                                                                          });
        }

        /// <summary>
        /// Returns an Async&lt;bool&gt; that completes exactly once on each branch. It succeeds
        /// only if the network reconnect succeeds, the main menu exists and the client ends up
        /// controlling a team. A team counts as free when its AI is off and no client is assigned
        /// to it.
        /// </summary>
        private Async<bool> Reconnect(string cause, int reconnectAttempt)
        {
            var asyncToReturn = new Async<bool>();

            _networkManager.Reconnect().Wait(response => {
                // A successful network reconnect is still reported as a failure when Main is null.
                if (response.success && _menuSystemManager.Main != null) {
                    // Host status is read before DisposeServer so that it reflects the old server.
                    var wasHost = _game.server != null;
                    _game.DisposeServer(); // Dispose the old server - we need to use a new one if we're the host.

                    _log.Info(string.Format("[Reconnect Attempt{0}]: Successfully reconnected to game! ClientId: {1}", reconnectAttempt, _game.client.ClientID), LogCategory.Local);

                    var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();

                    var freeTeams = adventureFacade.Teams.All.Where(x => x.AiMode == SongsOfConquest.Common.Ai.AiMode.Off && !adventureFacade.Teams.HasClient(x.Id)).ToArray();

                    // A free team whose ID equals the client ID is preferred, otherwise the first
                    // free team is used. For example, with free teams 2 and 3, client 3 joins team
                    // 3 and client 5 joins team 2.
                    ITeamState teamToJoin = freeTeams.FirstOrDefault(x => x.Id == _game.client.ClientID) ?? freeTeams.FirstOrDefault();
                    Async<bool> joinTeamAsync = new Async<bool>();
                    if (teamToJoin != null) {
                        _clientTeamManager.Join(teamToJoin.Id, "").Wait(joinResult => {
                            // Only ResponseCodes.Ok counts as a successful join; any other code
                            // fails the reconnect attempt.
                            joinTeamAsync.Complete(joinResult == ResponseCodes.Ok);
                        });
                    } else {
                        // With no free team, the attempt still succeeds if the client already
                        // controls one of the teams.
                        var alreadyInTeam = adventureFacade.Teams.All.Any(x =>
                                                adventureFacade.Teams.GetClientForTeam(x.Id) == _game.client.ClientID
                                            );
                        if (!alreadyInTeam) {
                            _log.Error(string.Format("No team to join was found for client id: {0} after reconnect! Game will not work properly. Disbanding...",
                                    _game.client.ClientID), LogCategory.Local);

                        }

                        joinTeamAsync.Complete(alreadyInTeam);
                    }

                    joinTeamAsync.Wait(joinTeamSucceeded => {
                        if (joinTeamSucceeded) {
                            asyncToReturn.Complete(true);
                            _disconnectEvent.Reconnected("Auto");

                            var battleState = _game.client.Context.GetInstance<IClientBattleFacade>();
                            // The second argument is true only for a non-host client in an active
                            // battle that is not a quick battle.
                            _menuSystemManager.Main?.SyncAdventureState(true, !wasHost && battleState.IsBattleActive && !battleState.IsQuickBattle, _game, SongsOfConquest.Common.NetworkLocation.Online,
                                                                            adventureFacade.MapSettings);
                        } else {
                            _log.Error(string.Format("[Reconnect Attempt{0}]: Failed to reconnect to game: {1} - when trying to connect to the network team", reconnectAttempt, cause), LogCategory.Local);

                            asyncToReturn.Complete(false);
                        }
                    });

                } else {
                    _log.Error(string.Format("[Reconnect Attempt{0}]: Failed to reconnect to game: {1}", reconnectAttempt, cause), LogCategory.Local);
                    asyncToReturn.Complete(false);
                }

            });

            return asyncToReturn;
        }

        /// <summary>
        /// Shows the cause inside the localized description, and whatever the result, abandons the
        /// game to the main menu. If Main is null, no popup is shown and nothing is abandoned.
        /// </summary>
        private void DisconnectWithPopup(string cause)
        {
            _menuSystemManager.Main?.ShowMessage(
                _localizationHandler.GetText("Common/SelfDisconnect/Title"),
                _localizationHandler.GetText("Common/SelfDisconnect/Description", cause),
                _localizationHandler.GetText("Common/Confirm"))
                .Wait(result => {
                    _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
                });
        }
    }
}
