/*
 * Carries a client's answer to a consent question to every participant. A client sends a Request
 * whose RespondToConsentLobbyPayload names the question type, the asking client and the answer,
 * and server-created requests are rejected. The builder adds the sender's id as RespondingClientId
 * and broadcasts one Response for all. The executor does nothing.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Lobby
{
    [Serializable]
    public class RespondToConsentLobbyPayload
    {
        public LobbyConsentType Type;
        public int AskingClientId;
        public LobbyConsentResponseType LobbyConsentResponseType;

        public override string ToString()
        {
            // AskingClientId is the client who raised the question, not the one answering.
            return $"Type: {Type}. ClientId: {AskingClientId}, Response: {LobbyConsentResponseType}";
        }
    }

    public class RespondToConsentLobbyCommand : ICommandContainer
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
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.Payload, clientID), ResponseProcessType.All);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            /// <summary>
            /// Taken from the builder's clientID, so it reflects the sender of the request rather
            /// than anything in the payload.
            /// </summary>
            public int RespondingClientId;
            public RespondToConsentLobbyPayload Payload;

            public Response(RespondToConsentLobbyPayload payload, int respondingClientId)
            {
                RespondingClientId = respondingClientId;
                Payload = payload;
            }

            public string GetDebugInfo()
            {
                return $"RespondingClient:{RespondingClientId}. {Payload}";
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
