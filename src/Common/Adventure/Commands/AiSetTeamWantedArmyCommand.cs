/*
 * Sets a team's AI wanted army value through the command pipeline: only a server-created request
 * validated on the server passes, the builder copies team id and value into a response processed
 * on the listen server and local client, and the executor writes the value onto that team's AI
 * state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Commands
{
    public class AiSetTeamWantedArmyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public int Value;

            public Request(int teamId, int value)
            {
                TeamId = teamId;
                Value = value;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _serverAdventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // The value passes through unchanged, with no range check on this path, so any int
                // reaches the executor.
                Add(new Response(request.TeamId, request.Value), ResponseProcessType.ListenServerAndLocalClient);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public int Value;

            public Response(int teamId, int value)
            {
                TeamId = teamId;
                Value = value;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Typed as the common facade rather than the server one, since this executor also runs
            /// on the local client.
            /// </summary>
            [Inject] private ICommonAdventureFacade _serverAdventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Overwrites any previous wanted value; the team is looked up again by id on the
                // executing side.
                _serverAdventureFacade.Teams.Get(response.TeamId).Ai.WantedArmyValue = response.Value;
            }
        }
    }
}
