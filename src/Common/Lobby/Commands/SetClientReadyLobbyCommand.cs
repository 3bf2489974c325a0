/*
 * Marks every team held by one client as ready or not ready. The validator accepts a request only
 * if the named client sits in at least one team and only if that client sent it. The builder then
 * fans the request out into one response per team of that client. Each response sets
 * IsReadyToStart on a single team state.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetClientReadyLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int                    ClientId;
            public bool                   IsReady;
            public Request(int clientId, bool isReady)
            {
                ClientId = clientId;
                IsReady  = isReady;
            }
        }
        

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {

                // Counts the teams that contain the client; zero means the client holds no team.
                if (_facade.AllTeams.Count(x => _facade.IsClientInTeam(x.Id, request.ClientId)) == 0)
                {
                    return Fail();
                }

                    // A request naming a different client than its sender is rejected, so a client
                    // can only change its own readiness.
                    if (clientID != request.ClientId)
                    {
                        return Fail();
                    }

                return Succeed();
            }
        }
        
        
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;
            

            protected override void Build(Request request, int clientID)
            {
                // One client may hold several teams, so each of them gets its own response with
                // the same flag.
                var teamsForClient = _facade.GetForClient(request.ClientId);

                foreach (var team in teamsForClient)
                {
                    Add(new Response(team.Id, request.IsReady));

                }


            }
        }


        public class Response : ICommandResponse
        {
            public int                    TeamId;
            public bool                   IsReady;
            public Response(int teamId, bool isReady)
            {
                TeamId = teamId;
                IsReady = isReady;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var state = _facade.GetTeamState(response.TeamId);
                state.IsReadyToStart = response.IsReady;

            }
        }
    }
}
