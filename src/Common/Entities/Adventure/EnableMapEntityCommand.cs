/*
 * Turns on the state of one map entity, mirroring the disable command step for step. The validator
 * confirms the entity exists and that the request came from the server and is being checked there.
 * The builder wraps the same id in one broadcast Response. The executor then calls EnableState
 * with that id on every receiver.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Facade;


namespace SongsOfConquest.Common.Entities.Adventure 
{
    public class EnableMapEntityCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;

            public Request(int mapEntityId) {
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : Fennelia.Networking.AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A missing entity fails first, so the origin flags below are only reached for ids
                // that exist.
                if(!_adventureFacade.MapEntities.Exists(request.MapEntityId))
                {
                    return Fail();
                }

                // Both flags must hold: a server-created request checked anywhere other than the
                // server, or any client-created request, yields a false result.
                return new ValidationResult((info.isServerCreatedRequest && info.isValidatingOnServer));
            }
        }

        public class ResponseBuilder : Fennelia.Networking.AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Exactly one Response is added per request, carrying the id unchanged.
                Add(new Response(request.MapEntityId), ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;

            public Response(int mapEntityId)
            {
                MapEntityId = mapEntityId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) 
            {
                _adventureFacade.MapEntities.EnableState(response.MapEntityId);
            }
        }
    }
}
