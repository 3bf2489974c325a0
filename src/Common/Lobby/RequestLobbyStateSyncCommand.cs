/*
 * Lets a client ask for a copy of the lobby state. The request carries no data, and only a
 * client-created request passes validation. The builder answers with a Response naming the
 * requesting client, processed only for that client. The executor does nothing, so the transfer
 * itself happens outside these classes.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Lobby
{
    public class RequestLobbyStateSyncCommand : ISyncCommandContainer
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
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(clientID), ResponseProcessType.Self);
            }
        }

        public class Response : ICommandResponse
        {
            /// <summary>
            /// The sender's id, taken from the builder's clientID rather than from the request.
            /// </summary>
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
