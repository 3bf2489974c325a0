/*
 * Sends an interaction order for one commander and one map entity to the client that owns the
 * commander's team. RequestValidator accepts only server-created requests where both the entity
 * and the commander exist and the commander's team has AiMode Off. ResponseBuilder then resolves
 * the commander's team and the client for that team. It adds the Response with ClientSideRequest
 * as its process type, addressed to that client, instead of broadcasting it.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;
using SongsOfConquest.Common.Ai;


namespace SongsOfConquest.Common.Entities.Adventure 
{
    public class ForceInteractMapEntityCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int MapEntityId;

            public Request(int commanderId, int mapEntityId) {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : Fennelia.Networking.AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The origin check comes first, so a client-made request fails without any facade
                // lookups.
                if(!info.isServerCreatedRequest)
                {
                    return Fail();
                }
                
                // The entity is fetched only to test for null; the validator does nothing else
                // with it.
                if(_adventureFacade.MapEntities.Get(request.MapEntityId) == null)
                {
                    return Fail();
                }
                
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                if(commander == null)
                {
                    return Fail();
                }

                var team = _adventureFacade.Teams.Get(commander.TeamId);
                
                // Any AiMode other than Off fails, so only teams with AI switched off reach
                // Succeed.
                if(team.AiMode != AiMode.Off)
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : Fennelia.Networking.AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Get is called without a null check; this relies on the validator having already
                // confirmed that the commander exists.
                int teamId = _adventureFacade.Commanders.Get(request.CommanderId).TeamId;
                var clientOwningTeam = _adventureFacade.Teams.GetClientForTeam(teamId);
                
                // The response carries both ids unchanged and is targeted at clientOwningTeam
                // alone, with ClientSideRequest as its process type.
                Add(new Response(request.CommanderId, request.MapEntityId), ResponseProcessType.ClientSideRequest, clientOwningTeam);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int MapEntityId;

            public Response(int commanderId, int mapEntityId)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            
            protected override void Execute(Response response, ExecutorInfo info) 
            {
            }
        }
    }
}
