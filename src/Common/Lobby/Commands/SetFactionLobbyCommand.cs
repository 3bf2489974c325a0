/*
 * Changes the faction of one lobby team. Validation rejects changes during Loading, unchanged
 * values, teams whose faction the map forces, and unknown or profile-excluded factions. It also
 * rejects edits by the wrong party: a human team may only be changed by its own client or by the
 * server while it is not ready, and an AI team only while hosting. The builder copies the request
 * into a response, and the executor stores FactionIndex on the team state.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Ai;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetFactionLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int                    TeamId;
            public int                    FactionIndex;
            public Request(int teamId, int factionIndex)
            {
                TeamId       = teamId;
                FactionIndex = factionIndex;
            }
        }


        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;
            [Inject] private IFactionLookup            _factionLookup;
            [Inject] private IClientSettings           _clientSettings;
                

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }

                var state = _facade.GetTeamState(request.TeamId);

                if (state.FactionIndex == request.FactionIndex)
                {
                    return Fail();
                }

                // Applied only when not validating on the server: a local player who is ready
                // cannot edit factions. The numbered Fail codes distinguish these rejections from
                // the unnumbered ones.
                if (!info.isValidatingOnServer && _facade.LocalIsReady)
                {
                    return Fail(1);
                }
                
                // The null-conditional lets this check pass when no map is set. Any forced entry
                // for the team blocks the change, whatever faction it names.
                if (_facade.CurrentMap?.ForcedFactions.FirstOrDefault(x => x.Team == request.TeamId) != null)
                {
                    return Fail(2);
                }

                // The Random sentinel skips the lookup. Any other index must resolve to a faction
                // included in the current debug content profile.
                if (request.FactionIndex != LobbyPlayerSettings.FactionIndexRandom)
                {
                    var faction = _factionLookup.GetFaction(request.FactionIndex);
                    if(faction == null || !_clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile))
                    {
                        return Fail();
                    }
                }
                
                if (state.AiMode == AiMode.Off)
                {

                    if (state.IsReadyToStart)
                    {
                        return Fail(3);
                    }


                    // Server-created requests skip the ownership check; all others must come from
                    // the client assigned to the team.
                    if (!info.isServerCreatedRequest)
                    {
                        if (_facade.GetClientForTeam(request.TeamId) != clientID)
                        {
                            return Fail(4);
                        }
                    }
                }
                else
                {
                    // For a team under AI control, only the host may set the faction.
                    if (!_facade.IsHosting)
                    {
                        return Fail(10);
                    }
                }

                return Succeed();
            }
            
        }
        
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.FactionIndex));
            }
        }
        
        
        
        public class Response : ICommandResponse
        {
            public int                    TeamId;
            public int                    FactionIndex;
            public Response(int teamId, int factionIndex)
            {
                TeamId       = teamId;
                FactionIndex = factionIndex;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var state = _facade.GetTeamState(response.TeamId);
                state.FactionIndex  = response.FactionIndex;
            }
        }
    }
}
