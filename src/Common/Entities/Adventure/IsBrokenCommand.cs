/*
 * Sets the IsBroken flag on map entities: either one entity by id, or every entity whose
 * IIsBrokenComponent Identifier equals Reference.name. In both the validator and the builder, a
 * non-negative MapEntityId selects the single-entity path and a negative one selects the reference
 * path. The builder expands the reference path into one broadcast Response per matching entity.
 * The executor then writes the flag onto that entity's component. Validation passes only for
 * server-created requests validated on the server.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Facade;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure 
{
    public class IsBrokenCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public IsBrokenReference Reference;
            public int MapEntityId;
            public bool IsBroken;
        }

        public class RequestValidator : Fennelia.Networking.AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// This fail code is returned when no target carries an IIsBrokenComponent;
            /// MapEntityIsBrokenCommand reuses it for the same case.
            /// </summary>
            public const byte NoIsBrokenComponentFound = 10;
            
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                bool isValid = false;
                
                // Example: MapEntityId 5 checks only entity 5, while MapEntityId -1 ignores the id
                // and searches by Reference.name instead.
                if(request.MapEntityId >= 0)
                {
                    isValid = _adventureFacade.MapEntities.Get(request.MapEntityId).HasComponent<IIsBrokenComponent>();
                }
                else
                {
                    // One entity whose component Identifier matches is enough for the check to
                    // pass.
                    isValid = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IIsBrokenComponent>()
                        .Select(x => x.GetComponent<IIsBrokenComponent>())
                        .Any(x => x.Identifier == request.Reference.name);
                }

                if(!isValid)
                {
                    return Fail(NoIsBrokenComponentFound);
                }

                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : Fennelia.Networking.AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // This uses the same sign test as the validator, so the path chosen here matches
                // the one that was validated.
                if(request.MapEntityId >= 0)
                {
                    Add(new Response() {MapEntityId = request.MapEntityId, IsBroken = request.IsBroken}, ResponseProcessType.Broadcast);
                    return;
                }
                
                // The filter is the same as the validator's, and each match gets its own Response,
                // so three matching entities produce three broadcasts.
                var isBrokenComponents = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IIsBrokenComponent>()
                    .Where(x => x.GetComponent<IIsBrokenComponent>().Identifier == request.Reference.name);
                foreach(var component in isBrokenComponents)
                {
                    Add(new Response() {MapEntityId = component.Id, IsBroken = request.IsBroken}, ResponseProcessType.Broadcast);
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;
            public bool IsBroken;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) 
            {
                // Each Response names exactly one entity, so the executor updates only that
                // entity's component, whichever path produced it.
                var isBrokenComponent = _adventureFacade.MapEntities.Get(response.MapEntityId).GetComponent<IIsBrokenComponent>();
                isBrokenComponent.IsBroken = response.IsBroken;
            }
        }
    }
}
