/*
 * Server-side AI command that records that a trigger has fired. The validator rejects a trigger id
 * already in the AI's triggered list, and otherwise accepts only server-created requests checked
 * on the server. The builder sends a response to all clients with history, and each executor
 * appends an entry with the trigger and interactor ids to the adventure state's AI trigger list.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiAddTriggerStateCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public string TriggerId;
            public int InteractorId;

            public Request(string triggerId, int interactorId)
            {
                TriggerId = triggerId;
                InteractorId = interactorId;
            }
        }

        /// <summary>
        /// Failure code returned when the trigger id is already recorded.
        /// </summary>
        public const byte TriggerAlreadyAdded = 10;
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private IAdventureState _adventureState;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                //check if the trigger already exists, no need to add it again. also this would lead to duplicatess on execution
                if (_adventureState.Ai.TriggeredTriggers.Any(tt=>tt.TriggerId == request.TriggerId))
                {
                    return Fail(TriggerAlreadyAdded);
                }
                
                // Success requires both flags, so a client-sent request or a check run off the
                // server is rejected.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response { TriggerId = request.TriggerId, InteractorId = request.InteractorId },
                    ResponseProcessType.AllClientsAddToHistory, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public string TriggerId;
            public int InteractorId;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private IAdventureState _adventureState;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Appends without its own duplicate check, relying on the validator's test against
                // the triggered list.
                _adventureState.Ai.TriggeredTriggers.Add(new AiTriggerEntry(response.TriggerId, response.InteractorId));
            }
        }
    }
}
