/*
 * Answers lobby consent requests on the client. Initialize creates a persistent GameObject and
 * subscribes to executed command responses. Each AskConsentLobbyCommand response is routed by
 * consent type to a check that awaits privilege, permission, mod or realm queries. The check then
 * sends a RespondToConsentLobbyCommand request that echoes the type and asking client id along
 * with a result. Every check takes its cancellation token from that GameObject, so Initialize must
 * run before any response is handled. Dispose unsubscribes and destroys the object, which cancels
 * checks still in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bitwave.Platform;
using Bitwave.Platform.ModIO;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Lobby;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
    public class ClientLobbyConsentManagementSystem : IInitializable, IDisposable
    {
        private IClientLobbyFacade _lobbyFacade;
        private ICommandProcessor _commandProcessor;
        private ILavaNetManager _lavaNetManager;
        private IPlatformUtility _platformUtility;
        private IUserRelationshipManager _userRelationshipManager;
        private ILocalizationHandler _localization;
        private IUserPrivilegeManager _userPrivilegeManager;
        private GameObject _cancellationGameObject;
        private IModManager _modManager;
        
        /// <summary>
        /// Only stores the injected services; the GameObject and the event subscription are created
        /// later, in Initialize.
        /// </summary>
        [Inject]
        public ClientLobbyConsentManagementSystem(IClientLobbyFacade lobbyFacade, ICommandProcessor commandProcessor,  ILavaNetManager lavaNetManager, IPlatformUtility platformUtility, IUserRelationshipManager userRelationshipManager, ILocalizationHandler localization, IUserPrivilegeManager userPrivilegeManager, IModManager modManager)
        {
            _lobbyFacade = lobbyFacade;
            _commandProcessor = commandProcessor;
            _lavaNetManager = lavaNetManager;
            _platformUtility = platformUtility;
            _userRelationshipManager = userRelationshipManager;
            _localization = localization;
            _userPrivilegeManager = userPrivilegeManager;
            _modManager = modManager;
        }

        public void Initialize()
        {
            // The object exists only to supply GetCancellationTokenOnDestroy tokens to the async
            // checks. DontDestroyOnLoad stops a scene change from cancelling pending checks.
            _cancellationGameObject = new GameObject("ClientLobbyConsentManagementSystem-CancellationTokenObject");
            UnityEngine.Object.DontDestroyOnLoad(_cancellationGameObject);
            // The subscription comes after the object is created, so a handler never reads a null
            // _cancellationGameObject.
            _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
        }

        public void Dispose()
        {
            // Destroying the object fires the destroy tokens handed to running checks. Their
            // awaits are cancelled, so those checks send no response unless an enclosing catch
            // handles the cancellation. The null check makes a second Dispose skip the destroy.
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
            if (_cancellationGameObject != null)
            {
                UnityEngine.Object.Destroy(_cancellationGameObject);
                _cancellationGameObject = null;
            }
        }

        private void HandleResponseExecuted(ICommandResponse r)
        {
            // Every other response type is ignored.
            if (r is AskConsentLobbyCommand.Response askConsentResponse)
            {
                HandleAskConsent(askConsentResponse);
            }
        }

        private void HandleAskConsent(AskConsentLobbyCommand.Response askConsentResponse)
        {
            // When AskingPlayerCanCheck is false for this type and the local network player's id
            // equals AskingClientId, this client is the asker and sends nothing. In every other
            // case the receiving client answers, including the asker for types where the check is
            // true.
            if (ServerLobbyConsentManagementSystem.AskingPlayerCanCheck(askConsentResponse.Payload.Type) == false &&
                _lavaNetManager.currentGame.GetNetworkPlayer(_lavaNetManager.currentGame.client.ClientID).id == askConsentResponse.Payload.AskingClientId)
                return;

            switch (askConsentResponse.Payload.Type)
            {
                case LobbyConsentType.AskToJoin:
                    CheckAskToJoinConsent(askConsentResponse);
                    break;
                case LobbyConsentType.AskToUseUGC:
                    CheckUserGeneratedContentConsent(askConsentResponse);
                    break;
                
                case LobbyConsentType.AskToPlayASpecificMap:
                    CheckSpecificMapConsent(askConsentResponse);
                    break;
                
                case LobbyConsentType.AskToSwitchCrossplayRealm:
                    CheckSwitchCrossplayRealm(askConsentResponse);
                    break;
                
                default:
                    // An unrecognised consent type throws synchronously, inside the
                    // OnResponseExecuted handler.
                    throw new InvalidOperationException($"Invalid {nameof(LobbyConsentType)} with value {askConsentResponse.Payload.Type}. Needs code.");
            }
        }

        private void CheckSpecificMapConsent(AskConsentLobbyCommand.Response askConsentResponse)
        {
            async UniTask AsyncWork(CancellationToken cancellationToken = default)
            {
                // The privilege is awaited once up front and reused by both the mod branch and the
                // local-map branch.
                var userPrivilege = await _userPrivilegeManager.RequestPrivilege(UserPrivilege.InGame_Multiplayer, false, cancellationToken);

                // First throws if no player has isServer set. The host's parsed user id feeds a
                // ViewUserGeneratedContent permission check, and only the local-map branch reads
                // that result.
                var serverPlayer = _lavaNetManager.currentGame.AllPlayers.First(x => x.isServer);
                var serverUserId = _platformUtility.TryParseFromString(serverPlayer.userID);
                var hasPermission = _userRelationshipManager.HasPermission(serverUserId, UserPermission.ViewUserGeneratedContent, out _);

                // The response starts as Denied. It stays Denied in the mod branch when the
                // privilege is false or when LoadModReference returns null.
                var response = LobbyConsentResponseType.Denied;
                var mapData = askConsentResponse.Payload.MapData;

                // Unrestricted content bypasses every map-type and mod check.
                if (_platformUtility.CanPlayWithUnrestrictedContent())
                {
                    response = LobbyConsentResponseType.Success;
                }
                else if (!string.IsNullOrEmpty(mapData.modIdentifier))
                {
                    if (userPrivilege)
                    {
                        try
                        {
                            // The mod manager is set up lazily, on the first mod map this client
                            // is asked about.
                            if (!_modManager.IsSetup)
                            {
                                await _modManager.SetupForPrimaryUser(cancellationToken);
                            }

                            var modReference = await _modManager.LoadModReference(mapData.modIdentifier, cancellationToken);

                            if (modReference != null)
                            {
                                // The pooled list goes back to the pool when the using block ends,
                                // so it must not be kept beyond it.
                                using (CollectionPool<List<ModIOUserID>, ModIOUserID>.Get(out var blockList))
                                {
                                    await _modManager.GetBlockList(blockList, cancellationToken);

                                    // For example, if the mod's CreatorId is in the fetched block
                                    // list, the answer is MapCreatorIsBlocked. Otherwise it is
                                    // Success.
                                    response = blockList.Contains(modReference.CreatorId)
                                        ? LobbyConsentResponseType.MapCreatorIsBlocked
                                        : LobbyConsentResponseType.Success;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception in setup, loading or block-list retrieval becomes
                            // Denied, and a response is still sent. Cancellation also arrives as
                            // an exception, so it is handled the same way here.
                            Debug.LogError("Failed when trying to check UGC map with mod.io. Message: " + e.Message);
                            response = LobbyConsentResponseType.Denied;
                        }
                    }
                }
                else
                {
                    var mapType = mapData.type;
                    // Official and Random maps need no privilege or permission.
                    if (mapType == MapProviderType.Official || mapType == MapProviderType.Random)
                    {
                        response = LobbyConsentResponseType.Success;
                    }
                    else if (mapData.type == MapProviderType.Local)
                    {
                        // On PlayStation, local maps are denied whatever the privilege or
                        // permission.
                        if (_platformUtility.CurrentPlatform == Platform.PlayStation)
                        {
                            response = LobbyConsentResponseType.Denied;
                        }
                        else
                        {
                            // Both values must be true. For example, privilege true and permission
                            // false gives Denied.
                            response = userPrivilege && hasPermission ? LobbyConsentResponseType.Success : LobbyConsentResponseType.Denied;
                        }
                    }
                    else
                    {
                        // This throws inside the forgotten task, so the exception never reaches
                        // HandleAskConsent and no response is sent.
                        throw new NotImplementedException("Unhandled case when asking if a map could be played. This needs code to work!. Raw JSON:\n" + JsonUtility.ToJson(askConsentResponse));
                    }
                }

                SendResponse(new RespondToConsentLobbyPayload
                {
                    Type = askConsentResponse.Payload.Type,
                    AskingClientId = askConsentResponse.Payload.AskingClientId,
                    LobbyConsentResponseType = response
                });
            }

            // Forget starts the check and returns at once, so the event handler never waits on
            // platform or mod.io calls.
            AsyncWork(_cancellationGameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private void CheckSwitchCrossplayRealm(AskConsentLobbyCommand.Response askConsentResponse)
        {
            async UniTask AsyncWork(CancellationToken cancellationToken = default)
            {
                await RunWork();

                async UniTask RunWork()
                {
                    // NOTE: The realm may have changed meanwhile, so respond whether the asked realm is still among the valid ones.
                    var allowedCrossplayRealms = await _platformUtility.GetAvailableCrossplayRealms(forceUpdate: false, cancellationToken: cancellationToken);
                    // The answer is Success only if the requested NewCrossplayRealm appears in the
                    // list fetched here. Otherwise it is Denied.
                    SendResponse(new RespondToConsentLobbyPayload
                    {
                        Type = askConsentResponse.Payload.Type,
                        AskingClientId = askConsentResponse.Payload.AskingClientId,
                        LobbyConsentResponseType = allowedCrossplayRealms.Contains(askConsentResponse.Payload.NewCrossplayRealm) ? LobbyConsentResponseType.Success : LobbyConsentResponseType.Denied
                    });
                }
            }
            
            AsyncWork(_cancellationGameObject.GetCancellationTokenOnDestroy()).Forget();
        } 
        
        private void CheckUserGeneratedContentConsent(AskConsentLobbyCommand.Response askConsentResponse)
        {
            async UniTask AsyncWork(CancellationToken cancellationToken = default)
            {
                // UGC consent depends only on the local user's multiplayer privilege, not on any
                // relationship with other players.
                var userPrivilege = await _userPrivilegeManager.RequestPrivilege(UserPrivilege.InGame_Multiplayer, false, cancellationToken);
                
                SendResponse(new RespondToConsentLobbyPayload
                {
                    Type = askConsentResponse.Payload.Type,
                    AskingClientId = askConsentResponse.Payload.AskingClientId,
                    LobbyConsentResponseType = userPrivilege ? LobbyConsentResponseType.Success : LobbyConsentResponseType.Denied
                });
            }
            
            AsyncWork(_cancellationGameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private void CheckAskToJoinConsent(AskConsentLobbyCommand.Response askConsentResponse)
        {
            async UniTask AsyncWork(CancellationToken cancellationToken = default)
            {
                var g = _lavaNetManager.currentGame;
                // The asking client's network player supplies both the platform user id and the
                // display name for registration.
                var np = g.GetNetworkPlayer(askConsentResponse.Payload.AskingClientId);
                var userId = _platformUtility.TryParseFromString(np.userID);

                // some platforms may need this
                await _userRelationshipManager.RegisterUser(userId, np.name, cancellationToken);
                
                var canInvite = _userRelationshipManager.HasPermission(userId, UserPermission.InviteToMultiplayerSession, out var deniedCause);

                // The response is derived from deniedCause alone. Any reason not listed throws
                // inside the forgotten task, and no response is sent in that case.
                var response = deniedCause switch
                {
                    UserPermissionDenyReason.PermissionGranted => LobbyConsentResponseType.Success,
                    UserPermissionDenyReason.UnknownFailure => LobbyConsentResponseType.UnknownFailure,
                    UserPermissionDenyReason.TargetIsBlocked => LobbyConsentResponseType.JoiningPlayerIsBlocked,
                    UserPermissionDenyReason.TargetIsNotAverageDRMPlayer=> LobbyConsentResponseType.JoiningPlayerIsDRMFree, 
                    UserPermissionDenyReason.TargetIsRequiredDRMPlayer => LobbyConsentResponseType.JoiningPlayerRequiresDRM,
                    
                    _ => throw new InvalidOperationException($"Invalid {nameof(UserPermissionDenyReason)} with value {deniedCause}. Needs code.")
                };
                
                SendResponse(new RespondToConsentLobbyPayload
                {
                    Type = askConsentResponse.Payload.Type,
                    AskingClientId = askConsentResponse.Payload.AskingClientId,
                    LobbyConsentResponseType = response
                }); 
            }

            AsyncWork(_cancellationGameObject.GetCancellationTokenOnDestroy()).Forget();
        }
        
        /// <summary>
        /// Every check funnels its result through here as a RespondToConsentLobbyCommand request.
        /// </summary>
        private void SendResponse(RespondToConsentLobbyPayload payload)
        {
            _commandProcessor.SendRequest(new RespondToConsentLobbyCommand.Request(payload));
        }
    }
}
