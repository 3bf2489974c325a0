/*
 * Pillages a building, or repairs one the commander's own team owns. The validator checks, in
 * order, that the entity exists, that it has a building component and that the commander exists;
 * then it applies ownership rules that depend on the building's current state; finally it requires
 * a server-created request. The builder picks the new state from ownership alone, and computes
 * gold only when pillaging with ShouldGainGold set. It then queues a
 * ChangeBuildingStateCommand.Response, this command's Response, an optional gold request and, on
 * pillage, pact-breaking requests in both directions. The executor does nothing; the building's
 * state changes through ChangeBuildingStateCommand's executor.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class PillageBuildingCommand : ICommandContainer
    {
        // Don't allow 0 as index because .Fail doesn't work with 0.
        // We do a 1-based index here.
        public const byte MapEntityNotFound = 1;
        public const byte MapEntityLacksBuildingComponent = 2;
        public const byte CommanderNotFound = 3;
        public const byte CannotPillageBuildingWhereYouAreOwner = 4;
        public const byte CannotPillageBuildingWhereYouAreOriginalOwner = 5;
        public const byte CannotRepairBuildingsYouDontOwn = 6;
        public const byte NotServerCreated = 7;

        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int MapEntityId;
            /// <summary>
            /// This only matters when the result is Pillaged; a repair never computes gold.
            /// </summary>
            public bool ShouldGainGold;
            
            public Request(int commanderId, int mapEntityId, bool shouldGainGold)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
                ShouldGainGold = shouldGainGold;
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

                ICommanderState commander = _facade.Commanders.Get(request.CommanderId);
                if (commander == null)
                {
                    return Fail(CommanderNotFound);
                }

                // The current owner is used by both state branches below and is compared with the
                // commander's team.
                int teamId = _facade.MapEntities.GetOwningTeamId(mapEntity.Id);

                if (building.State == BuildingState.Normal)
                {
                    // Can't pillage buildings owned by teams we're in partnership with.
                    if (_facade.Teams.IsInPartnership(teamId, commander.TeamId))
                    {
                        return Fail(CannotPillageBuildingWhereYouAreOwner);
                    }

                    // Even when another team now owns the building, it cannot be pillaged if the
                    // team that originally owned it is in partnership with the commander's team.
                    if (_facade.Teams.IsInPartnership(_facade.MapEntities.GetOriginalOwningTeamId(mapEntity.Id), commander.TeamId))
                    {
                        return Fail(CannotPillageBuildingWhereYouAreOriginalOwner);
                    }
                }
                else if (building.State == BuildingState.Pillaged)
                {
                    // Repair needs strict equality with the owning team, so a partner of the owner
                    // cannot repair. A building in any state other than Normal or Pillaged skips
                    // both branches.
                    if (teamId != commander.TeamId)
                    {
                        return Fail(CannotRepairBuildingsYouDontOwn);
                    }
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
            [Inject] private ICommonAdventureFacade _facade;
            protected override void Build(Request request, int clientID)
            {
                var mapEntity = _facade.MapEntities.Get(request.MapEntityId);
                var commander = _facade.Commanders.Get(request.CommanderId);
                var building = mapEntity.GetComponent<IIsBuildingComponent>();

                var owningTeamId = _facade.MapEntities.GetOwningTeamId(mapEntity.Id);
                // Example: with the building owned by team 2, a commander on team 2 gets Normal (a
                // repair) and a commander on team 3 gets Pillaged. The building's current state is
                // not consulted here.
                BuildingState newBuildingState = (owningTeamId == commander.TeamId)
                    ? BuildingState.Normal
                    : BuildingState.Pillaged;

                // Pillaging buildings where we lose them does not automatically
                // give us the gold.
                int goldGained =
                    (newBuildingState == BuildingState.Pillaged && request.ShouldGainGold)
                        ? building.CalculateGoldGainedIfPillaged(request.CommanderId)
                        : 0;

                // This Response is added directly, skipping ChangeBuildingStateCommand's
                // validator, and is queued ahead of this command's own Response, which carries the
                // same new state together with the gold.
                Add(new ChangeBuildingStateCommand.Response(request.MapEntityId, newBuildingState), ResponseProcessType.ForceExecuteAsServer);
                Add(
                    new PillageBuildingCommand.Response(
                        request.CommanderId,
                        request.MapEntityId,
                        newBuildingState,
                        goldGained
                    ), ResponseProcessType.ForceExecuteAsServer
                );

                // A repair, ShouldGainGold set to false, or a calculation that returns 0 all add
                // no resource request.
                if (goldGained > 0)
                {
                    Add(new AddResourceCommand.Request(commander.TeamId,
                        ResourceType.Gold,
                        goldGained,
                        resourceOrigin: ResourceOrigin.PickUp));                    
                }

                // If they pillage, we all become hostile to each other.
                if (newBuildingState == BuildingState.Pillaged)
                {
                    // Two requests are sent, one per direction: the pillager's team ends its pact
                    // with reason DidPillage, and the owner's team ends its pact with reason
                    // WasPillaged.
                    Add(new SetNonAggressionPactStatusCommand.Request(
                        fromTeamId: commander.TeamId,
                        toTeamId: owningTeamId,
                        newStatus: false,
                        reason: SetNonAggressionPactStatusCommand.Reason.DidPillage));
                    
                    Add(new SetNonAggressionPactStatusCommand.Request(
                        fromTeamId: owningTeamId,
                        toTeamId: commander.TeamId,
                        newStatus: false,
                        reason: SetNonAggressionPactStatusCommand.Reason.WasPillaged));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int MapEntityId;
            public BuildingState NewBuildingState;
            public int GoldGained;

            public Response(int commanderId, int mapEntityId, BuildingState newBuildingState, int goldGained)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
                NewBuildingState = newBuildingState;
                GoldGained = goldGained;
            }
        }

        /// <summary>
        /// Nothing is applied here; the building's state is set by the
        /// ChangeBuildingStateCommand.Response queued before this one.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
