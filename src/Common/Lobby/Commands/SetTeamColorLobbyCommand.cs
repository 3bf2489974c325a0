/*
 * Changes a team's color in the lobby. The validator rejects the request while loading, when the
 * team's color is forced, when no network team exists, or when the color is unchanged. After that,
 * a human team may be changed only by its owner before they are ready, and an AI team only by the
 * host while the local player is not ready. Unlike the other lobby commands, the executor writes
 * to the server's team registry rather than to the lobby facade.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetTeamColorLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public int Color;

            public Request(int teamId, int color)
            {
                TeamId = teamId;
                Color = color;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                
                var teamLobbyState = _facade.GetTeamState(request.TeamId);
                // A forced color blocks everyone, including the host and AI teams.
                if (teamLobbyState.IsColorForced)
                {
                    return Fail();
                }

                var team = _facade.GetNetworkTeam(request.TeamId);
                if (team == null)
                {
                    return Fail();
                }

                // Requesting the team's current color fails, so a no-op change never produces a
                // response.
                if (team.Color == request.Color)
                {
                    return Fail();
                }

                // Human teams return inside this block in every case: success only for the owning
                // client whose team is not ready.
                if (teamLobbyState.AiMode == AiMode.Off)
                {
                    if (_facade.GetClientForTeam(request.TeamId) != clientID)
                    {
                        return Fail();
                    }
                    
                    if (!teamLobbyState.IsReadyToStart)
                    {
                        return Succeed();
                    }
                    
                    return Fail();
                }

                
                // Reached only for AI teams, which need the host, and they succeed only while the
                // local player is not ready.
                if (!_facade.IsHosting)
                {
                    return Fail();
                }
                
                if (!_facade.LocalIsReady)
                {
                    return Succeed();
                }
                
                return Fail();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.Color));
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public int Color;

            public Response(int teamId, int color)
            {
                TeamId = teamId;
                Color = color;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private IGame _game;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The null-conditional means that wherever _game.server is null the response does
                // nothing, so the color is only stored where a server instance exists.
                _game.server?.Teams.SetColor(response.TeamId, response.Color);
            }
        }
    }
}
