/*
 * Carries a notice, from the server to the clients of that commander's partnership, that a
 * commander just changed a magic gate. Only server-created requests pass validation. The response
 * builder looks up the commander's team, its partnership and the client behind each team in it. It
 * then sends one response, copying the request's fields, to those clients for non-host processing.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Used for messaging people about just interacted with a magic gate
    /// </summary>
    public class MagicGateNotificationCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int MapEntityId;
            public MagicGateColor Color;
            public MagicGateStatus Status;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Clients cannot raise this notice themselves; any request the server did not
                // create fails.
                if (info.isServerCreatedRequest)
                    return Succeed();
                return Fail();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                var teamId = commander.TeamId;
                var team = _adventureFacade.Teams.Get(teamId);
                var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(team.Id);
                // Several teams can map to the same client, and Distinct stops that client from
                // getting the response twice. For example, teams 1 and 2 both on client 0 give
                // just {0}.
                var clientIds =
                    partnership.TeamsInPartnership.Select(x => GetClientForTeam(x)).Distinct().ToArray();

                Add(new Response()
                    {
                        CommanderId = request.CommanderId,
                        MapEntityId = request.MapEntityId,
                        Color = request.Color,
                        Status = request.Status,
                    }, ResponseProcessType.NonHost,
                    clientIds);
            }

            private int GetClientForTeam(int x)
            {
                return _adventureFacade.Teams.GetClientForTeam(x);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int MapEntityId;
            public MagicGateColor Color;
            public MagicGateStatus Status;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
