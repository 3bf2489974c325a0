/*
 * Server-only lobby command that broadcasts the outcome of a consent question to every client. It
 * reuses RespondToConsentLobbyPayload. Its validator accepts a request only when the server
 * created it, and the builder forwards the payload unchanged in one Response processed for all.
 * The executor does nothing, so handling lies with whoever observes the response.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Lobby
{
    public class FinalConsentLobbyCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public RespondToConsentLobbyPayload Payload;

            public Request(RespondToConsentLobbyPayload payload)
            {
                Payload = payload;
            }

            public string GetDebugInfo()
            {
                return Payload.ToString();
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The inverse of the client-facing consent commands: a request sent by a client is
                // rejected.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.Payload), ResponseProcessType.All);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public RespondToConsentLobbyPayload Payload;

            public Response(RespondToConsentLobbyPayload payload)
            {
                Payload = payload;
            }

            public string GetDebugInfo()
            {
                return Payload.ToString();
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
