/*
 * Defines a lobby command that carries a consent question from one client to every participant. A
 * client sends a Request wrapping an AskConsentLobbyPayload. The validator accepts it only when
 * the server did not create it. The builder echoes the same payload in one Response processed for
 * all, and the executor does nothing, so any reaction happens outside these classes.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;

namespace SongsOfConquest.Common.Lobby
{
    [Serializable]
    public class AskConsentLobbyPayload
    {
        public LobbyConsentType Type;
        public int AskingClientId;
        public MapProviderData MapData;
        public CrossplayRealm NewCrossplayRealm;

        public override string ToString()
        {
            // Reports only Type and AskingClientId, leaving out MapData and NewCrossplayRealm, so
            // the debug output from GetDebugInfo never shows them.
            return $"Type: {Type}. ClientId: {AskingClientId}";
        }
    }
    
    public class AskConsentLobbyCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public AskConsentLobbyPayload Payload;

            public Request(AskConsentLobbyPayload payload)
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
                // Rejects requests that originate on the server, so only a client can start a
                // consent question.
                return new ValidationResult(!info.isServerCreatedRequest);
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
            public AskConsentLobbyPayload Payload;

            public Response(AskConsentLobbyPayload payload)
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
