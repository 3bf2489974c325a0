/*
 * Switches the claim state of a claimable map entity, for example into Convert mode. The validator
 * checks that the entity exists, that its status really changes, that Convert has a commander to
 * use and that the owning team is in its turn. For Convert without a stored commander, the builder
 * first queues a StoreCommanderInBuildingCommand request for an adjacent commander of the owning
 * team. It then broadcasts a Response with the previous and new states. Each executor records the
 * current round and the building count on the component before it sets the new status.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ChangeMapEntitySiegeCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;
            public MapEntityClaimState NewState;

            public Request(int mapEntityId, MapEntityClaimState newState)
            {
                MapEntityId = mapEntityId;
                NewState = newState;
            }
        }

        /// <summary>
        /// Byte reasons passed to Fail, so a rejected request can report why it failed.
        /// </summary>
        public const byte NoCommanderForConvert = 10;
        public const byte CantChangeToSameMode = 11;

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null)
                {
                    return Fail();
                }

                IClaimableComponent claimableComponent = null;
                // A missing claimable component and an unchanged status both fail with
                // CantChangeToSameMode.
                if (!mapEntity.TryGetComponent(out claimableComponent)
                    || claimableComponent.Status == request.NewState)
                {
                    return Fail(CantChangeToSameMode);
                }

                // Convert needs a commander, either one already stored in the entity or one
                // standing next to it. Without either, the request fails with
                // NoCommanderForConvert.
                if (request.NewState == MapEntityClaimState.Convert &&
                    _adventureFacade.MapEntities.GetStoredCommander(request.MapEntityId) == null &&
                    GetNeighborCommander(_adventureFacade, mapEntity) == null)
                {
                    return Fail(NoCommanderForConvert);
                }

                // The request must come during the owning team's turn. The client id is not
                // compared with that team.
                var owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);
                return new ValidationResult(_adventureFacade.Teams.IsInCurrentTurn(owningTeamId));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);

                // Validation made sure that a stored or adjacent commander exists for Convert. So
                // when none is stored, the neighbour search here is expected to succeed, and a
                // store request for that commander is added before the Response.
                if (request.NewState == MapEntityClaimState.Convert &&
                    _adventureFacade.MapEntities.GetStoredCommander(request.MapEntityId) == null)
                {
                    var neighborCommander = GetNeighborCommander(_adventureFacade, mapEntity);
                    Add(new StoreCommanderInBuildingCommand.Request(neighborCommander.Id, request.MapEntityId));
                }
                
                // The previous status is read from the component here, before any executor has
                // applied NewState.
                Add(new Response(request.MapEntityId,
                                 _adventureFacade.MapEntities.GetOwningTeamId(mapEntity.Id),
                                 mapEntity.GetComponent<IClaimableComponent>().Status,
                                 request.NewState),
                    ResponseProcessType.Broadcast);
            }
        }

        /// <summary>
        /// Walks the entity's interaction points in order and, for each point, the owning team's
        /// commanders, returning the first commander adjacent to a point, or null when there is
        /// none. Example: with points A then B, if Y neighbours A and X neighbours only B, Y is
        /// returned.
        /// </summary>
        private static ICommanderState GetNeighborCommander(ICommonAdventureFacade adventureFacade, IMapEntity mapEntity)
        {
            var commanders =
                adventureFacade.Commanders.GetForTeam(
                    adventureFacade.MapEntities.GetOwningTeamId(mapEntity
                                                                    .Id),
                    false, false);
            foreach (var point in mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints)
            {
                foreach (var commander in commanders)
                {
                    if (adventureFacade.Level.AreNeighbors(point, commander.Position))
                    {
                        return commander;
                    }
                }
            }
            return null;
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;
            public int OwningTeamId;
            public MapEntityClaimState PreviousState;
            public MapEntityClaimState NewState;

            public Response(int mapEntityId, int owningTeamId,
                MapEntityClaimState previousState,
                MapEntityClaimState newState)
            {
                MapEntityId = mapEntityId;
                OwningTeamId = owningTeamId;
                PreviousState = previousState;
                NewState = newState;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(response.MapEntityId);
                var claimableComponent = mapEntity.GetComponent<IClaimableComponent>();

                // Records the round and the number of child entities in the Building category at
                // the moment of the change. Both are set before Status.
                claimableComponent.RoundWhenStatusChanged = _adventureFacade.Teams.CurrentRound;
                claimableComponent.AmountOfBuildingsWhenStatusChanged =
                    _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id).Count(x =>
                                                                                          x.Category ==
                                                                                          MapEntityCategory.Building);
                claimableComponent.Status = response.NewState;
            }
        }
    }
}
