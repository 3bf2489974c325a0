/*
 * Grants a team an amount of one resource through the networked command flow. A Request names the
 * team, resource type, amount and origin, and the validator accepts it only when the server
 * created it. The builder copies those four values unchanged into a Response. The executor then
 * looks up the team state through the injected adventure facade and adds the amount to its
 * resources. The origin is carried in both messages and shown in their debug text, but it is not
 * passed to AddResource.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class AddResourceCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            /// <summary>
            /// Team whose resources change; the executor resolves it with Teams.Get on the facade.
            /// </summary>
            public int TeamId;
            public int Amount;
            public ResourceType ResourceType;
            /// <summary>
            /// Origin of the resource, for example Sales when SellArtifactToMarketCommand adds one
            /// request per sell-value entry.
            /// </summary>
            public ResourceOrigin ResourceOrigin;

            public Request(int teamId, ResourceType resourceType, int amount, ResourceOrigin resourceOrigin)
            {
                TeamId = teamId;
                ResourceType = resourceType;
                Amount = amount;
                ResourceOrigin = resourceOrigin;
            }

            public string GetDebugInfo()
            {
                return $"TeamId: {TeamId}. Amount: {Amount}. ResourceType: {ResourceType}. ResourceOrigin: {ResourceOrigin}.";
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Clients can never issue this command themselves. Only requests created on the
                // server are valid, such as those other server-side builders add.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The response is a field-for-field copy of the request; nothing is recomputed or
                // clamped between request and execution.
                Response response = new Response(request.TeamId, request.ResourceType, request.Amount, request.ResourceOrigin);
                Add(response);
            }
        }
        
        public class Response : IDebuggableCommandResponse
        {
            public int TeamId;
            public int Amount;
            public ResourceType ResourceType;
            public ResourceOrigin ResourceOrigin;

            public Response(int teamId, ResourceType resourceType, int amount, ResourceOrigin resourceOrigin)
            {
                TeamId = teamId;
                ResourceType = resourceType;
                Amount = amount;
                ResourceOrigin = resourceOrigin;
            }

            public string GetDebugInfo()
            {
                return $"TeamId: {TeamId}. Amount: {Amount}. ResourceType: {ResourceType}. ResourceOrigin: {ResourceOrigin}.";
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                ITeamState state = _adventureFacade.Teams.Get(response.TeamId);
                // Only the type and amount reach AddResource, and Amount is passed through without
                // any sign or range check here.
                state.Resources.AddResource(response.ResourceType, response.Amount);
            }
        }
    }
}
