/*
 * Sets an adventure-map entity's guarded component to Disabled. The validator accepts only
 * server-created requests for an existing entity whose guarded component is present and not
 * already disabled. The builder emits a Localize response that carries only the entity id, and the
 * executor writes the new guarded type.
 */
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class DisableIsGuardedComponentCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;

            public Request(int mapEntityId)
            {
                this.MapEntityId = mapEntityId;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            
            protected override ValidationResult Validate(DisableIsGuardedComponentCommand.Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest) return Fail();
                
                var mapEntity = this._facade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null) return Fail();
                
                // A component that is already disabled fails validation, so a repeated request is
                // rejected rather than applied twice.
                if (!mapEntity.TryGetComponent(out IIsGuardedComponent isGuardedComponent) || isGuardedComponent.GuardedType == IsGuardedType.Disabled) return Fail();

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(DisableIsGuardedComponentCommand.Request request, int clientID)
            {
                Add(new DisableIsGuardedComponentCommand.Response(request.MapEntityId), ResponseProcessType.Localize);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int MapEntityId;

            public Response(int mapEntityId)
            {
                this.MapEntityId = mapEntityId;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;
            
            protected override void Execute(DisableIsGuardedComponentCommand.Response response, ExecutorInfo info)
            {
                // The entity and component are looked up without null checks; this relies on
                // validation having confirmed that both exist when the request was built.
                this._facade.MapEntities.Get(response.MapEntityId).GetComponent<IIsGuardedComponent>().GuardedType = IsGuardedType.Disabled;
            }
        }
    }
}
