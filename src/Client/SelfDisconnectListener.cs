/*
 * Recovers the client after the game raises a disconnect, by retrying the connection behind a
 * prompt that lets the player reconnect or leave. Initialize subscribes HandleGameDisconnected to
 * onGameDisconnected and Dispose removes it, so the two must be called as a pair. After a
 * one-second delay, TryReconnect chooses the adventure prompt when an adventure menu system exists
 * and the battle prompt otherwise. Each prompt shows a blocking message, awaits Reconnect and, on
 * failure, calls itself with the attempt number raised by one. Reconnect restores the network
 * link, takes over a team and resyncs the adventure state; once the attempt number reaches five, a
 * popup is shown and the game is abandoned.
 */
using System;
using System.Linq;
using Analytics.Events;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client
{
    public class SelfDisconnectListener : IInitializable, IDisposable
    {
        private readonly IGame _game;
        private readonly IMenuSystemManager _menuSystemManager;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ILog _log;
        private readonly IDisconnectEvent _disconnectEvent;
        private readonly INetworkManager _networkManager;
        private readonly IClientTeamManager _clientTeamManager;
        private readonly IAsyncTaskProcessor _asyncTaskProcessor;

        [Inject]
        public SelfDisconnectListener(IGame game, IMenuSystemManager menuSystemManager, ILocalizationHandler localizationHandler, ILog log, IDisconnectEvent disconnectEvent, INetworkManager networkManager, IClientTeamManager clientTeamManager, IAsyncTaskProcessor asyncTaskProcessor)
        {
            _game = game;
            _menuSystemManager = menuSystemManager;
            _localizationHandler = localizationHandler;
            _log = log;
            _disconnectEvent = disconnectEvent;
            _networkManager = networkManager;
            _clientTeamManager = clientTeamManager;
            _asyncTaskProcessor = asyncTaskProcessor;
        }

        public void Initialize()
        {
            _game.onGameDisconnected += HandleGameDisconnected;
        }
        public void Dispose()
        {
            _game.onGameDisconnected -= HandleGameDisconnected;
        }

        /// <summary>
        /// Every disconnect starts a fresh sequence at attempt 1; the retry count lives only in the
        /// arguments passed down the recursion, so no state is shared between separate disconnects.
        /// </summary>
        private void HandleGameDisconnected(string cause, string debugMessage)
        {
            TryReconnect(cause, debugMessage);
        }
        private void TryReconnect(string cause, string debugMessage, int reconnectAttempt = 1)
        {
            // Reporting happens once per disconnect, on the first attempt, and only when a cause
            // is given. A null or empty cause skips the log lines and the analytics event, but
            // reconnection still goes ahead.
            if (!string.IsNullOrEmpty(cause) && reconnectAttempt == 1)
            {
                _log.Info($"Game Disconnected: {cause}");
                var log = _game.GetNetworkActivityLog();
                _log.Info(string.Join("\n", _game.GetNetworkActivityLog()));
                _disconnectEvent.Disconnected(_game, cause, debugMessage, _networkManager.recentErrors, log);
            }

            _log.Info("Disconnected with cause:" + cause + ". debugMessage:" + debugMessage + ". Trying to reconnect.");

            // The one-second wait runs on Unity time, and the choice of prompt is made only once
            // it elapses, using whichever menu system exists at that moment.
            _asyncTaskProcessor.Delay(1f, new UnityTime()).Wait(() =>
            {
                if (_menuSystemManager.AdventureMenusystem != null)
                {
                    ReconnectAdventure(cause, reconnectAttempt);
                }
                else
                {
                    ReconnectBattle(cause, reconnectAttempt);
                }
            });

        }
        private void ReconnectBattle(string cause, int reconnectAttempt)
        {
            // The retry cap is checked before prompting. Attempts 1 to 4 each prompt; after the
            // fourth failed Reconnect the call arrives with 5, and the player gets the final popup
            // instead of another question.
            if (reconnectAttempt >= 5)
            {
                DisconnectWithPopup(cause);
                return;
            }

            // Because of the null-conditional, a missing Main menu skips the whole chain,
            // including the Wait callback, so no prompt appears and no further attempt is made.
            _menuSystemManager.Main?.AskQuestion(_localizationHandler.GetText("Adventure/ReconnectMenu/Title"), _localizationHandler.GetText("Adventure/ReconnectMenu/Description"), _localizationHandler.GetText("Adventure/ReconnectMenu/Reconnect"), _localizationHandler.GetText("Adventure/ReconnectMenu/Leave")).Wait(response =>
            {
                // Any unsuccessful answer, such as choosing the Leave option, abandons the game
                // and returns to the main menu without trying to reconnect.
                if (!response.Success)
                {
                    _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
                    return;
                }

                // The blocking message is keyed to this instance so HideBlockingMessage(this)
                // removes the same message once Reconnect completes.
                _menuSystemManager.Main?.ShowBlockingMessage(this, _localizationHandler.GetText("Common/ReconnectPopup/Header"), _localizationHandler.GetText("Common/ReconnectPopup/Message"));

                Reconnect(cause, reconnectAttempt).Wait(success =>
                {
                    // The message is hidden whatever the outcome, so a retry prompt never appears
                    // underneath it.
                    _menuSystemManager.Main?.HideBlockingMessage(this);
                    if (!success)
                    {
                        // A retry goes straight back to the prompt without the one-second delay
                        // that TryReconnect applies.
                        ReconnectBattle(cause, reconnectAttempt + 1);
                    }
                });
            });
        }
        private void ReconnectAdventure(string cause, int reconnectAttempt)
        {
            if (reconnectAttempt >= 5)
            {
                DisconnectWithPopup(cause);
                return;
            }

            // Here the Leave text is passed before the Reconnect text, and the callbacks follow
            // that order: the first abandons the game, the second starts a reconnect.
            _menuSystemManager.AdventureMenusystem?.ShowCustomMessageMenu(_localizationHandler.GetText("Adventure/ReconnectMenu/Title"), _localizationHandler.GetText("Adventure/ReconnectMenu/Description"),
                _localizationHandler.GetText("Adventure/ReconnectMenu/Leave"), _localizationHandler.GetText("Adventure/ReconnectMenu/Reconnect"), () =>
                {
                    _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
                }, () =>
                {
                    _menuSystemManager.Main?.ShowBlockingMessage(this, _localizationHandler.GetText("Common/ReconnectPopup/Header"), _localizationHandler.GetText("Common/ReconnectPopup/Message"));

                    Reconnect(cause, reconnectAttempt).Wait(success =>
                    {
                        _menuSystemManager.Main?.HideBlockingMessage(this);
                        if (!success)
                        {
                            ReconnectAdventure(cause, reconnectAttempt + 1);
                        }
                    });
                });
        }

        /// <summary>
        /// Completes with true only when the network reconnect succeeds, the Main menu exists and
        /// the client ends up owning a team; every other path completes with false, which makes the
        /// caller retry or give up.
        /// </summary>
        private Async<bool> Reconnect(string cause, int reconnectAttempt)
        {
            var asyncToReturn = new Async<bool>();
            _networkManager.Reconnect().Wait(response =>
            {
                if (response.success && _menuSystemManager.Main != null)
                {
                    // Host status is read before the server is disposed; later it decides whether
                    // SyncAdventureState is asked to resume an active battle.
                    var wasHost = _game.server != null;
                    _game.DisposeServer();

                    _log.Info($"[Reconnect Attempt{reconnectAttempt}]: Successfully reconnected to game! ClientId: {_game.client.ClientID}");
                    var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();

                    // Candidate teams are those with AI mode on and no client attached.
                    var aiTeam = adventureFacade.Teams.All.Where(x => x.AiMode == SongsOfConquest.Common.Ai.AiMode.On && !adventureFacade.Teams.HasClient(x.Id)).ToArray();

                    // The team whose id equals the client id is preferred, otherwise the first
                    // candidate. With candidate ids 2 and 3, client id 3 joins team 3 and client
                    // id 4 joins team 2.
                    var teamToJoin = aiTeam.FirstOrDefault(x => x.Id == _game.client.ClientID) ?? aiTeam.FirstOrDefault();

                    var joinTeamAsync = new Async<bool>();

                    if (teamToJoin != null)
                    {
                        _clientTeamManager.Join(teamToJoin.Id).Wait(joinResult =>
                        {
                            joinTeamAsync.Complete(joinResult == Fennelia.Networking.Games.Teams.ResponseCodes.Success);
                        });
                    }
                    else
                    {
                        // With no free AI team, success depends on whether some team is already
                        // mapped to this client id; if none is, the attempt fails and an error is
                        // logged.
                        var hasTeam = adventureFacade.Teams.All.Any(x => adventureFacade.Teams.GetClientForTeam(x.Id) == _game.client.ClientID);

                        if (!hasTeam)
                        {
                            _log.Error($"No team to join was found for client id: {_game.client.ClientID} after reconnect! Game will not work properly. Disbanding...");
                        }

                        joinTeamAsync.Complete(hasTeam);
                    }

                    joinTeamAsync.Wait(joinTeamSucceeded =>
                    {
                        if (joinTeamSucceeded)
                        {
                            // The result is completed before the reconnect event and the state
                            // sync run, so the caller hides the blocking message first.
                            asyncToReturn.Complete(true);
                            _disconnectEvent.Reconnected("Auto");

                            var battle = _game.client.Context.GetInstance<IClientBattleFacade>();
                            // The battle flag is true only for a client that was not the host,
                            // while a battle is active and it is not a quick battle.
                            _menuSystemManager.Main?.SyncAdventureState(true, !wasHost && battle.IsBattleActive && !battle.IsQuickBattle, _game, NetworkLocation.Online, adventureFacade.MapSettings);
                        }
                        else
                        {
                            _log.Error($"[Reconnect Attempt{reconnectAttempt}]: Failed to reconnect to game: {cause} - when trying to connect to the network team");
                            asyncToReturn.Complete(false);
                        }
                    });
                }
                else
                {
                    _log.Error($"[Reconnect Attempt{reconnectAttempt}]: Failed to reconnect to game: {cause}");
                    asyncToReturn.Complete(false);
                }
            });
            return asyncToReturn;
        }

        /// <summary>
        /// Any response to the popup, confirm or otherwise, abandons the game; the cause is passed
        /// into the description text.
        /// </summary>
        private void DisconnectWithPopup(string cause)
        {
            _menuSystemManager.Main?.ShowMessage(_localizationHandler.GetText("Common/SelfDisconnect/Title"), _localizationHandler.GetText("Common/SelfDisconnect/Description", cause), _localizationHandler.GetText("Common/Confirm")).Wait((result) =>
            {
                _menuSystemManager.Main.AbandonGame(_game, MainMenuSceneType.MainMenu);
            });
        }
    }
}
