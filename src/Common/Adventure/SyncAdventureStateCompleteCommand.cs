/*
 * Lets a client report that it has finished receiving the adventure state. Only requests sent by a
 * client pass validation. The builder puts the sender's own client id into the response, so a
 * client can only report on its own behalf.
 */
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using ILogger = UnityEngine.ILogger;





namespace SongsOfConquest.Common.Adventure
{
    public class SyncAdventureStateCompleteCommand : ISyncCommandContainer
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
                // The reverse of the server-only check in the all-clients completion command: here
                // a server-created request fails.
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(clientID));
            }
        }

        public class Response : ICommandResponse
        {
            public int ClientToSync;

            public Response(int clientToSync)
            {
                ClientToSync = clientToSync;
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
