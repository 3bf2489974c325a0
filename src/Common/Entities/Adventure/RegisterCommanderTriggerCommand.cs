/*
 * Records that one commander interacted with the triggers of another commander. A server-created
 * request passes validation only when the trigger commander exists. The builder broadcasts the
 * three values unchanged. Each executor finds every trigger of that commander with the requested
 * type and registers the interacting commander id, together with the current round, in that
 * trigger's interaction stats.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class RegisterCommanderTriggerCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int InteractingCommanderId;
            public int TriggerCommanderId;
            public CommanderTriggerType TriggerType;

            public Request(int interactingCommanderId, int triggerCommanderId, CommanderTriggerType triggerType)
            {
                InteractingCommanderId = interactingCommanderId;
                TriggerCommanderId = triggerCommanderId;
                TriggerType = triggerType;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // isValidatingOnServer is not required here, so the check can pass wherever a
                // server-created request is validated.
                return new ValidationResult(info.isServerCreatedRequest
                                            && _adventureFacade.Commanders.Get(request.TriggerCommanderId) != null);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.InteractingCommanderId, request.TriggerCommanderId, request.TriggerType),
                    ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            public int InteractingCommanderId;
            public int TriggerCommanderId;
            public CommanderTriggerType TriggerType;

            public Response(int interactingCommanderId, int triggerCommanderId, CommanderTriggerType triggerType)
            {
                InteractingCommanderId = interactingCommanderId;
                TriggerCommanderId = triggerCommanderId;
                TriggerType = triggerType;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Triggers of other types are left alone, and if none match, nothing is
                // registered. With two triggers of the requested type, both receive the same id
                // and round.
                _adventureFacade.Commanders.Get(response.TriggerCommanderId).Triggers
                    .Where(x => x.Type == response.TriggerType)
                    .ForEach(x =>
                             {
                                 // CurrentRound is read on the executing side when the response is
                                 // applied; it is not carried in the request.
                                 x.InteractionStats.RegisterInteraction(
                                     response.InteractingCommanderId,
                                     _adventureFacade.Teams.CurrentRound);
                             });
            }
        }
    }
}
