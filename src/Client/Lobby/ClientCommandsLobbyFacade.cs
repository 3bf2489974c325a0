/*
 * Client-side lobby facade that sends lobby command requests through the client command processor
 * and turns the responses it executes into typed events for listeners. Initialize hooks the
 * inherited HandleResponseDelegate to the processor's OnResponseExecuted, and Dispose unhooks it.
 * In between, each executed response reaches OnResponseExecuted, which matches its type and raises
 * team, kick, map, map-settings or handshake events. Validation and sending also go through that
 * same processor. The small payload classes carry each event's data.
 */
using System;
using JetBrains.Annotations;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
    /// <summary>
    /// Implements IInitializable and IDisposable so the container drives the subscription lifetime.
    /// Initialize and Dispose must be paired, or the processor keeps calling into this instance.
    /// </summary>
    public class ClientCommandsLobbyFacade : CommonCommandsLobbyFacade, IClientCommandsLobbyFacade, IInitializable, IDisposable
    {
        /// <summary>
        /// Carries no payload. It is raised only for a team-name response, and always after the
        /// OnTeamUpdated raised for that team.
        /// </summary>
        public Action OnTeamNameChanged { get; set; }
        public Action<OnTeamUpdatedPayload> OnTeamUpdated { get; set; }
        public Action<OnClientKickedPayload> OnClientKicked { get; set; }
        public Action<OnMapChangedPayload> OnMapChanged { get; set; }
        public Action<MapSettings> OnMapSettingsChanged { get; set; }
        public Action OnHandshakeStateChanged { get; set; }

        private readonly IClientCommandProcessor _commandProcessor;

        [Inject]
        protected ClientCommandsLobbyFacade(IClientCommandProcessor commandProcessor, ILocalUser localUser)
            : base(localUser)
        {
            _commandProcessor = commandProcessor;
        }

        public void Initialize()
        {
            // Responses executed before this runs raise no events here.
            _commandProcessor.OnResponseExecuted += HandleResponseDelegate;
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseDelegate;
        }

        /// <summary>
        /// Dispatches on the response's runtime type. Response types not listed fall through the
        /// switch and raise nothing. Most team-scoped responses only raise OnTeamUpdated with the
        /// response's team id.
        /// </summary>
        protected override void OnResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case JoinTeamLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case LeaveTeamLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                // Raises OnTeamUpdated first and OnClientKicked second, so listeners see the
                // changed team before the kick notice.
                case KickTeamLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    OnClientKicked.SafeInvoke(new OnClientKickedPayload()
                    {
                        ClientId = response.KickedClient,
                        Reason = KickReason.KickedByHost
                    });
                    break;
                // Raises one OnClientKicked per listed client, each with GameStartedWithoutYou,
                // and no team update. An empty list raises nothing.
                case PurgeUnassignedClientsLobbyCommand.Response response:
                    foreach (var clientId in response.ClientId)
                    {
                        OnClientKicked.SafeInvoke(new OnClientKickedPayload()
                        {
                            ClientId = clientId,
                            Reason = KickReason.GameStartedWithoutYou
                        });
                    }

                    break;
                // Passes the map's provider data and metadata together, so listeners can show the
                // map without loading it.
                case SetMapLobbyCommand.Response response:
                    OnMapChanged.SafeInvoke(new OnMapChangedPayload()
                    {
                        MapProviderData = response.MapProviderData,
                        Metadata = response.MapMetadata
                    });
                    break;
                case SetMapSettingsLobbyCommand.Response response:
                    OnMapSettingsChanged.SafeInvoke(response.NewSettings);
                    break;
                case SetAiModeLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetFactionLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetClientReadyLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetTeamNameLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    OnTeamNameChanged.SafeInvoke();
                    break;
                case SetTeamColorLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case ResetTeamLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetPartnershipIndexLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetStartingWielderLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                case SetPlayerSettingsLobbyCommand.Response response:
                    InvokeTeamUpdated(response.TeamId);
                    break;
                // Matched by type alone, since nothing from this response is read.
                case SetHandshakeStateLobbyCommand.Response:
                    OnHandshakeStateChanged.SafeInvoke();
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh payload on each call. For example, teamId 3 yields a payload whose TeamId
        /// is 3.
        /// </summary>
        private void InvokeTeamUpdated(int teamId)
        {
            OnTeamUpdated.SafeInvoke(new OnTeamUpdatedPayload() { TeamId = teamId });
        }

        /// <summary>
        /// Validation is left entirely to the command processor; this facade adds no checks of its
        /// own.
        /// </summary>
        protected override ValidationResult ValidateRequest(ICommandRequest request)
        {
            return _commandProcessor.ValidateRequest(request);
        }

        /// <summary>
        /// Sending returns nothing. The outcome comes back later as a response through
        /// OnResponseExecuted.
        /// </summary>
        protected override void ProcessRequest(ICommandRequest request)
        {
            _commandProcessor.SendRequest(request);
        }
    }

    public class OnTeamUpdatedPayload
    {
        /// <summary>
        /// The team id of the team of interest. 
        /// </summary>
        public int TeamId;
    }

    /// <summary>
    /// Used both for a single host kick and for each client purged at game start; Reason tells the
    /// two apart.
    /// </summary>
    public class OnClientKickedPayload
    {
        /// <summary>
        /// The client that was kicked. 
        /// </summary>
        public int ClientId;

        /// <summary>
        /// The reason for the kick. 
        /// </summary>
        public KickReason Reason;
    }
    
    /// <summary>
    /// Payload for OnMapChanged, filled straight from the map-change response.
    /// </summary>
    public class OnMapChangedPayload
    {
        /// <summary>
        /// The map provider data. Which provider and which map identification within. 
        /// </summary>
        public MapProviderData MapProviderData;
        
        /// <summary>
        /// The map metadata. Contains all the information about the map so that we don't have to load the actual map just to show things within the UI. 
        /// </summary>
        public AdventureMapMetadata Metadata;
    }
}
