/*
 * Tracks lobby consent votes on the server. When an ask-consent response runs, it records one
 * pending entry for each player who must answer. Each respond-to-consent response then marks that
 * player's entry. A final consent request goes out as soon as any non-success answer arrives or
 * every listed player has answered, and the request is then dropped from the active list. Command
 * handling is hooked in Initialize, the disconnect hook is attached from Tick once the game's
 * server exists, and Dispose unhooks both; a disconnect denies every request still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Server.Lobby
{
    public class ServerLobbyConsentManagementSystem : IInitializable, IDisposable, ITickable
    {
        private ICommandProcessor _commandProcessor;
        private ILog _log;
        private IGame _game;
        /// <summary>
        /// Set once the disconnect handler is attached, so Tick attaches it only once and Dispose
        /// only detaches what was actually attached.
        /// </summary>
        private bool _didInitializeListeners;

        /// <summary>
        /// Pending consent requests, each identified by its asking client and consent type.
        /// </summary>
        private List<LobbyConsentRegistryEntry> _activeRequests = new();

        [Inject]
        public ServerLobbyConsentManagementSystem(ICommandProcessor commandProcessor, ILog log, IGame game)
        {
            _commandProcessor = commandProcessor;
            _log = log;
            _game = game;
        }

        public void Initialize()
        {
            _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
        }

        public void Tick()
        {
            // _game.server can be null, so this check repeats every tick until it is set, then
            // never again.
            if(!_didInitializeListeners && _game.server != null)
            {
                _game.server.Players.OnPlayerDisconnected += HandlePlayerDisconnected;
                _didInitializeListeners = true;
            }
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
            if (_didInitializeListeners)
            {
                _game.server.Players.OnPlayerDisconnected -= HandlePlayerDisconnected;
            }
        }

        private void HandleResponseExecuted(ICommandResponse r)
        {
            if (r is AskConsentLobbyCommand.Response askConsentResponse)
            {
                HandleAskConsent(askConsentResponse);
            }
            if (r is RespondToConsentLobbyCommand.Response consentResponse)
            {
                HandleConsentResponse(consentResponse);
            }
        }

        private void HandleConsentResponse(RespondToConsentLobbyCommand.Response consentResponse)
        {
            // Matching uses only asking client and type, so if two pending entries share that
            // pair, the first one in the list receives the answer.
            var activeRequest = _activeRequests.FirstOrDefault(x => x.AskPayload.AskingClientId == consentResponse.Payload.AskingClientId
                                                                    && x.AskPayload.Type == consentResponse.Payload.Type);
            if (activeRequest == null)
            {
                UnityEngine.Debug.LogError($"Could not find an active consent request for payload:{consentResponse.Payload}");
                return;
            }

            // The responding client must be listed in this request, since First throws otherwise;
            // a repeated answer simply overwrites the earlier payload.
            var responseEntry = activeRequest.ResponseEntries.First(x => x.ClientId == consentResponse.RespondingClientId);
            responseEntry.ResponsePayload = consentResponse.Payload;
            responseEntry.DidRespond = true;

            var responseType = consentResponse.Payload.LobbyConsentResponseType;

            // Example: with three listed players, a Denied from the first sends the final request
            // immediately as Denied, while three Success answers send it on the third answer as
            // Success.
            if (responseType != LobbyConsentResponseType.Success
                || activeRequest.ResponseEntries.All(x => x.DidRespond))
            {
                _commandProcessor.SendRequest(new FinalConsentLobbyCommand.Request(new RespondToConsentLobbyPayload
                {
                    AskingClientId = consentResponse.Payload.AskingClientId,
                    Type = consentResponse.Payload.Type,
                    LobbyConsentResponseType = responseType,
                }));

                // Once removed, any later answer for this request finds no entry and is logged as
                // an error.
                _activeRequests.Remove(activeRequest);
            }
        }

        private void HandleAskConsent(AskConsentLobbyCommand.Response askConsentResponse)
        {
            var newEntry = new LobbyConsentRegistryEntry
            {
                AskPayload = askConsentResponse.Payload,
            };
            var asker = askConsentResponse.Payload.AskingClientId;
            
            // Only for AskToUseUGC is the asker itself listed, and it must then answer like
            // everyone else.
            var anAskingClientIsAllowedToCheck = AskingPlayerCanCheck(askConsentResponse.Payload.Type);

            foreach (var anotherPlayer in _game.AllPlayers)
            {
                if (anotherPlayer.id != asker || anAskingClientIsAllowedToCheck)
                {
                    var responseEntry = new LobbyConsentRegistryResponseEntry
                    {
                        ClientId = anotherPlayer.id,
                        DidRespond = false,
                    };
                    newEntry.ResponseEntries.Add(responseEntry);
                }
            }

            // With nobody to ask, consent is granted at once and nothing is stored, so no later
            // answer is expected.
            if (newEntry.ResponseEntries.Count == 0) //only player in the lobby
            {
                _log.Info($"Only client {asker} in the lobby. Immediately giving consent for {askConsentResponse.Payload.Type}");
                _commandProcessor.SendRequest(new FinalConsentLobbyCommand.Request(new RespondToConsentLobbyPayload
                {
                    AskingClientId = askConsentResponse.Payload.AskingClientId,
                    Type = askConsentResponse.Payload.Type,
                    LobbyConsentResponseType = LobbyConsentResponseType.Success
                }));
                return;
            }

            _activeRequests.Add(newEntry);
        }

        private void HandlePlayerDisconnected(IPlayer player)
        {
            if (_activeRequests.Count > 0)
            {
                _log.Warning($"Client {player.ClientID} disconnected. Denying all {_activeRequests.Count} ongoing consent requests");
                // The list is copied and cleared before the denials are sent, so each pending
                // request is denied once and none remains, whether or not the departed player was
                // part of it.
                var clonedRequests = _activeRequests.ToArray();
                _activeRequests.Clear();
                foreach (var activeRequest in clonedRequests)
                {
                    _commandProcessor.SendRequest(new FinalConsentLobbyCommand.Request(new RespondToConsentLobbyPayload
                    {
                        AskingClientId = activeRequest.AskPayload.AskingClientId,
                        Type = activeRequest.AskPayload.Type,
                        LobbyConsentResponseType = LobbyConsentResponseType.Denied,
                    }));
                }
            }
        }

        /// <summary>
        /// Decides whether the asking player is among those who must respond; it returns true only
        /// for AskToUseUGC.
        /// </summary>
        public static bool AskingPlayerCanCheck(LobbyConsentType consentType)
        {
            switch (consentType)
            {
                case LobbyConsentType.AskToUseUGC:
                    return true;
                
                default:
                    return false;
            }
        }
    }
}
