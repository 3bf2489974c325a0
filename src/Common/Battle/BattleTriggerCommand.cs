/*
 * Fires a battle trigger for an interactor at a position, for server-created requests only. The
 * builder passes the interactor id, position and starting position to the trigger system bound
 * under the id "battle", handing itself over as the fourth argument. It then adds an empty
 * Response whose executor does nothing.
 */
using Fennelia.Networking;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class BattleTriggerCommand: ICommandContainer
    {
        public class Request: ICommandRequest
        {
            public int InteractorId;
            public Vector2Int Position;
            public Vector2Int StartingPosition;

            public Request(int interactorId, Vector2Int position, Vector2Int startingPosition)
            {
                this.InteractorId = interactorId;
                this.Position = position;
                this.StartingPosition = startingPosition;
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only the server-created flag matters; a client-created request always fails.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request>
        {
            [Inject(Id= "battle")]
            private ITriggerSystem _triggerSystem;
            protected override void Build(Request request, int clientID)
            {
                // This builder is passed in, and TryTrigger runs first, so the empty Response is
                // added after whatever the trigger system does.
                _triggerSystem.TryTrigger(request.InteractorId, request.Position, request.StartingPosition, this);
                Add(new Response());
            }
        }

        public class Response: ICommandResponse
        {
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
