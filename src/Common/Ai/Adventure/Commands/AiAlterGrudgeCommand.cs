/*
 * Server-only AI command that sets how much one team holds a grudge against another. The validator
 * accepts only server-created requests. The builder renames TeamToGrudge to GrudgeAgainstTeamId in
 * a response sent to all clients with history, and each executor writes the value into the grudge
 * data of the team's AI state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiAlterGrudgeCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public int TeamToGrudge;
            public float Value;

            public Request(int teamId, int teamToGrudge, float value)
            {
                TeamId = teamId;
                TeamToGrudge = teamToGrudge;
                Value = value;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Any request sent by a client fails here, without a failure code.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response
                    { TeamId = request.TeamId, GrudgeAgainstTeamId = request.TeamToGrudge, Value = request.Value },
                    ResponseProcessType.AllClientsAddToHistory, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public int GrudgeAgainstTeamId;
            public float Value;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The float is passed through as given, so the entry for the target team is set
                // from the response rather than accumulated here.
                _adventureFacade.Teams.Get(response.TeamId).Ai.Grudge.Set(response.GrudgeAgainstTeamId, response.Value);
            }
        }
    }
}
