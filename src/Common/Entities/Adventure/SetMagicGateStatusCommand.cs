/*
 * Sets the status of every magic gate of one color; only server-created requests are accepted. The
 * builder emits a response per matching key or barrier. For each barrier it also requests a
 * location status, Visible for Locked and Hidden otherwise, which is the state the barrier's
 * GetStatus reads back. The executor calls SetStatus on each gate component, which raises
 * onStatusChanged for the visuals.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class SetMagicGateStatusCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MagicGateColor color;
            public MagicGateStatus status;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests from clients always fail validation; only the server may change gate
                // status.
                if (info.isServerCreatedRequest)
                {
                    return Succeed();
                }

                return Fail();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Every status other than Locked hides the barrier's location.
                LocationComponentStatus status;
                switch (request.status)
                {
                    case MagicGateStatus.Locked:
                        status = LocationComponentStatus.Visible;
                        break;
                    default:
                        status = LocationComponentStatus.Hidden;
                        break;
                }

                // Covers keys and barriers alike; color is the only filter.
                foreach (var entity in _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IMagicGateCommonComponent>())
                {
                    var component = entity.GetComponent<IMagicGateCommonComponent>();
                    if (component.color != request.color)
                        continue;
                    Add(new Response
                    {
                        mapEntityId = entity.Id,
                        status = request.status
                    }, ResponseProcessType.BothInWaiting);
                    // Only barriers change location visibility; keys just receive the status
                    // response.
                    if (component.isBarrier)
                    {
                        Add(new SetMapEntityLocationStatusCommand.Request
                        {
                            MapEntityId = entity.Id,
                            Status = status
                        });
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int mapEntityId;
            public MagicGateStatus status;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Entities that no longer have a gate component are skipped.
                if (_adventureFacade.MapEntities.Get(response.mapEntityId).TryGetComponent<IMagicGateCommonComponent>(out var component))
                {
                    component.SetStatus(response.status);
                }
            }
        }
    }
}
