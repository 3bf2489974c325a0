/*
 * Replaces an AI team's budget for one area with a given set of resources. A server-created
 * Request for an AI-controlled team passes validation and is copied into a broadcast Response. The
 * executor then clears that area and adds a single entry built from the resources.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiSetBudgetCommand : ICommandContainer
    {
        public const byte TeamNotAiControlled = 1;
        
        public class Request : ICommandRequest
        {
            public int TeamId;
            public AiBudget.BudgetArea Area;
            /// <summary>
            /// The request calls this field Resource and the response calls it Resources. Both hold
            /// a whole TeamResourcesState for the area, not a single resource type.
            /// </summary>
            public TeamResourcesState Resource;

            public Request(int teamId, AiBudget.BudgetArea area, TeamResourcesState resource)
            {
                TeamId = teamId;
                Area = area;
                Resource = resource;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Unlike the alter command, this check does not look at any balance, so any resource
            /// set is accepted for an AI team.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                var team = _adventureFacade.Teams.Get(request.TeamId);
                if (!team.IsAiPlayer())
                {
                    return Fail(TeamNotAiControlled);
                }

                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.Area, request.Resource), ResponseProcessType.Broadcast, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public AiBudget.BudgetArea Area;
            public TeamResourcesState Resources;

            public Response(int teamId, AiBudget.BudgetArea area, TeamResourcesState resources)
            {
                TeamId = teamId;
                Area = area;
                Resources = resources;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var team = _adventureFacade.Teams.Get(response.TeamId);
                // The area is cleared before the entry is added, so the result replaces that
                // area's budget instead of adding to it.
                team.Ai.Budget.Clear(response.Area);
                team.Ai.Budget.Add(new AiBudget.Entry(response.Area, response.Resources));
            }
        }
    }
}
