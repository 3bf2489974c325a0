/*
 * Sets the State of a map entity's building component. The validator requires the entity, its
 * IIsBuildingComponent, a state different from the current one and a server-created request. The
 * builder copies the request into a Response unchanged, and the executor looks the entity up again
 * and assigns the state. PillageBuildingCommand's builder also adds this Response directly, so the
 * executor can run without this validator having checked the request.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class ChangeBuildingStateCommand : ICommandContainer
    {
        // Don't allow 0 as index because .Fail doesn't work with 0.
        // We do a 1-based index here.
        public const byte MapEntityNotFound = 1;
        public const byte MapEntityLacksBuildingComponent = 2;
        public const byte AlreadyInSameState = 3;
        public const byte NotServerCreated = 4;

        public class Request : ICommandRequest
        {
            public int MapEntityId;
            public BuildingState State;
            public Request(int mapEntityId, BuildingState state)
            {
                MapEntityId = mapEntityId;
                State = state;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
         
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IMapEntity mapEntity = _facade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null)
                {
                    return Fail(MapEntityNotFound);
                }

                IIsBuildingComponent building;
                if (!mapEntity.TryGetComponent<IIsBuildingComponent>(out building))
                {
                    return Fail(MapEntityLacksBuildingComponent);
                }

                // Asking for the state the building already has fails, so at validation time a
                // passing request always changes the state.
                if (building.State == request.State)
                {
                    return Fail(AlreadyInSameState);
                }

                if (!info.isServerCreatedRequest)
                {
                    return Fail(NotServerCreated);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // No game state is read here; the requested state goes straight into the Response.
                Add(new Response(request.MapEntityId, request.State), ResponseProcessType.ForceExecuteAsServer);
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;
            public BuildingState NewBuildingState;

            public Response(int mapEntityId, BuildingState newBuildingState)
            {
                MapEntityId = mapEntityId;
                NewBuildingState = newBuildingState;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var mapEntity = _facade.MapEntities.Get(response.MapEntityId);
                // GetComponent, not TryGetComponent: the executor relies on whoever produced the
                // Response having already confirmed that the entity has a building component.
                var building = mapEntity.GetComponent<IIsBuildingComponent>();

                building.State = response.NewBuildingState;
            }
        }
    }
}
