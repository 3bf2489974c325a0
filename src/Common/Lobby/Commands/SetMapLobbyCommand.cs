/*
 * Lets the lobby host switch to a different map and resets the lobby's teams around it. A request
 * carries the map's provider data, its metadata, its starting locations and a flag for filling
 * empty teams with AI. The validator requires a ready handshake, a lobby that is not loading, a
 * map other than the current one, and a hosting local side. The builder sets the player cap, then
 * queues the map response, one team reset per team, optional AI enabling, and finally automatic
 * client assignment. The executor copies the map data into the shared lobby facade and takes the
 * hostile growth rate from the new metadata.
 */
using System.Collections.Generic;
using System.IO;
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetMapLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MapProviderData NewMap;
            public AdventureMapMetadata Metadata;
            public List<MiniMapPreviewStartingLocation> StartingLocations;
            public bool FillEmptyTeamsWithAI;

            public Request(MapProviderData newMap, AdventureMapMetadata metadata, List<MiniMapPreviewStartingLocation> startingLocations, bool fillEmptyTeamsWithAI)
            {
                NewMap = newMap;
                Metadata = metadata;
                StartingLocations = startingLocations;
                FillEmptyTeamsWithAI = fillEmptyTeamsWithAI;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _lobbyFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_lobbyFacade.HandshakeState != LobbyHandshakeState.Ready)
                {
                    return Fail();
                }
                if (_lobbyFacade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                // Compares the new path's file name without extension against the current
                // PathName, so "maps/Valley.map" gives "Valley" and fails when PathName is also
                // "Valley"; if either side is empty the check is skipped.
                if (!string.IsNullOrEmpty(request.NewMap.path)
                    && !string.IsNullOrEmpty(_lobbyFacade.CurrentMap.PathName)
                    && Path.GetFileNameWithoutExtension(request.NewMap.path) == _lobbyFacade.CurrentMap.PathName)
                {
                    return Fail();
                }
                
                
                if (!_lobbyFacade.IsHosting) 
                {
                    return Fail();
                }
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private IServerLobbyFacade _lobbyFacade;
            
            protected override void Build(Request request, int clientID)
            {   
                // Runs before any response is added, and the cap comes from the request's metadata
                // rather than from the lobby's current map, which only changes when the response
                // executes.
                _lobbyFacade.SetMaxPlayers(request.Metadata.GetHumanPlayerCount());
                
                Add(new Response()
                {
                    MapProviderData = request.NewMap,
                    MapMetadata = request.Metadata,
                    StartingLocations = request.StartingLocations,
                });

                // Queued after the map response, with one reset for each entry in AllTeams.
                for (int i = 0; i < _lobbyFacade.AllTeams.Length; i++)
                {
                    Add(new ResetTeamLobbyCommand.Response(_lobbyFacade.AllTeams[i].Id));
                }

                if (request.FillEmptyTeamsWithAI)
                {
                    for (int i = 0; i < _lobbyFacade.AllTeams.Length; i++)
                    {
                        var team = _lobbyFacade.AllTeams[i];
                        var networkTeam = _lobbyFacade.GetNetworkTeam(team.Id);

                        // Only teams that have a network team and no client are switched to AI,
                        // and each keeps its existing AiDifficulty; a null network team is
                        // skipped.
                        if (networkTeam != null && !networkTeam.HasClient)
                        {
                            Add(new SetAiModeLobbyCommand.Request(team.Id, AiMode.On, team.AiDifficulty));
                        }
                    }
                }
                
                // Added last, so client assignment comes after the resets and any AI changes in
                // the response order.
                Add(new AutoAssignClientsLobbyCommand.Request());
            }
        }

        public class Response : ICommandResponse
        {
            public MapProviderData MapProviderData;
            public AdventureMapMetadata MapMetadata;
            public List<MiniMapPreviewStartingLocation> StartingLocations;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonLobbyFacade _lobbyFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // CurrentMap has to be assigned first, because the growth-rate line below reads
                // HostileGrowthPercentage from CurrentMap and so picks up the new metadata.
                _lobbyFacade.CurrentMap = response.MapMetadata;
                _lobbyFacade.CurrentMapProviderData = response.MapProviderData;
                _lobbyFacade.StartingLocations = response.StartingLocations;
                _lobbyFacade.MapSettings.HostileGrowthRate = _lobbyFacade.CurrentMap.HostileGrowthPercentage;
            }
        }
    }
}
