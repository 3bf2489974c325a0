/*
 * Lets a client ask to be sent the adventure state. Validation accepts only requests that did not
 * originate on the server. The builder copies the sender's client id into the response, together
 * with the force-resync flag. Whatever handles the response therefore knows which client to sync
 * and whether the sync was forced.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Entities;
using static SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Pool;
using Analytics.Events;
using Zenject;


namespace SongsOfConquest.Common.Adventure
{
    public class RequestAdventureStateSyncCommand : ISyncCommandContainer
    {
        public class Request : ICommandRequest
        {
            public bool ForceResync;

            public Request(bool forceResync)
            {
                ForceResync = forceResync;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // True only for client-sent requests; a server-created request fails.
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // clientID is the sender, so a client can only ask for a sync for itself.
                Add(new Response(clientID, request.ForceResync));
            }
        }

        public class Response : ICommandResponse
        {
            public bool IsForceResync;
            public int ClientToSync;

            public Response(int clientToSync, bool isForceResync)
            {
                ClientToSync = clientToSync;
                IsForceResync = isForceResync;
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
