/*
 * Relays a client disconnect, with the client's id and a list of team ids, as a response processed
 * on both server and clients. Only the server may issue it; the request's team list is passed on
 * into the response unchanged, without copying.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Adventure 
{
    public class OnClientDisconnectedCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int ClientId;
            public List<int> TeamIds;

            public Request(int clientId, List<int> teamIds)
            {
                ClientId = clientId;
                TeamIds = teamIds;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A client-sent request fails with no specific code.
                if (!info.isServerCreatedRequest)
                    return Fail();
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // ServerAndClient makes both the server and every client process this response.
                Add(new Response(request.ClientId, request.TeamIds), ResponseProcessType.ServerAndClient);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int ClientId;
            public List<int> TeamIds;

            public Response(int clientId, List<int> teamIds)
            {
                ClientId = clientId;
                TeamIds = teamIds;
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
