/*
 * Signals that every client has finished syncing the adventure state. Only the server may issue
 * it. The response is always processed, and its executor resets the commanders' dynamic map
 * caches, passing true, once the synced state is in place.
 */
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using Fennelia.Networking.Commands;






namespace SongsOfConquest.Common.Adventure
{
    public class SyncAdventureStateAllClientsCompleteCommand : ISyncCommandContainer
    {
        public class Request : ICommandRequest
        {
            public Request()
            {
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Passes only for server-created requests, so a client cannot send it.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(), ResponseProcessType.Always);
            }
        }

        public class Response : ICommandResponse
        {
            public Response()
            {
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // There is no isServer check, so this reset runs wherever the response is
                // executed.
                _facade.Commanders.ResetDynamicMapCaches(true);
            }
        }
    }
}
