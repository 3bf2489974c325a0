/*
 * Upgrades units still waiting in a recruitment pool from Vanilla to the next tier, paid for by a
 * team. The validator checks team membership and that the entity has a pool that is not a rally
 * point. It also checks that the reference is Vanilla, that the pool holds enough of those units,
 * that a higher tier is offered and that the team can pay the base pool cost. The builder emits a
 * global Response plus one withdrawal for each cost entry. The executor then moves the units
 * inside the pool from the old tier to the next.
 */
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class UpgradeTroopsInPoolCommand : ICommandContainer {
        /// <summary>
        /// Failure codes for this command. The numbers 14 and 15 mean something different in
        /// UpgradeTroopCommand.
        /// </summary>
        public const byte CantAfford = 2;
        public const byte NotAllowed = 3;
        public const byte MapEntityNotFound = 9;
        public const byte MapEntityLacksRecruitmentPool = 10;
        public const byte IsRallyPoint = 13;
        public const byte AskedForTooMany = 14;
        public const byte NotVanilla = 15;

        public class Request : ICommandRequest {
            public int TeamId;
            public int MapEntityId;
            /// <summary>
            /// Size is the number of pool units to upgrade. UpgradeType is their current tier.
            /// </summary>
            public TroopReference TroopReference;


            public Request(TroopReference reference, int teamId, int mapEntityId) {
                TeamId = teamId;
                MapEntityId = mapEntityId;
                TroopReference = reference;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            [Inject]
            private IFactionLookup _factionLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                // Requests created by the server skip the check that the client belongs to the
                // team.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(request.TeamId, clientID)) {
                    return Fail(NotAllowed);
                }

                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null) {
                    return Fail(MapEntityNotFound);
                }

                if (!mapEntity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPoolComponent)) {
                    return Fail(MapEntityLacksRecruitmentPool);
                }

                if (recruitmentPoolComponent is IRallyPointRecruitmentPoolComponent) {
                    return Fail(IsRallyPoint);
                }
                
                // Only Vanilla units qualify, so UpgradeType + 1 further down always means the
                // tier directly above Vanilla.
                if (request.TroopReference.UpgradeType != TroopUpgradeType.Vanilla) {
                    return Fail(NotVanilla);
                }

                // Counts the pool's units at the current tier. Example: with 8 available, a Size
                // of 10 fails and a Size of 8 passes.
                var numAvailableForUpgrade =
                    recruitmentPoolComponent.GetAvailableTroops(request.TroopReference.FactionIndex,
                        request.TroopReference.UnitIndex, request.TroopReference.UpgradeType);
                if (request.TroopReference.Size > numAvailableForUpgrade) {
                    return Fail(AskedForTooMany);
                }

                var availableTroopUpgradeType =
                    recruitmentPoolComponent.GetTroopUpgradeType(request.TroopReference.FactionIndex,
                        request.TroopReference.UnitIndex);
                // A strict check: the offered tier must be above the current one, so a pool that
                // offers only Vanilla rejects the request.
                if (request.TroopReference.UpgradeType >= availableTroopUpgradeType) {
                    return Fail(NotAllowed);
                }

                var team = _adventureFacade.Teams.Get(request.TeamId);
                // The cost comes only from the reference and the target tier, with no pool or team
                // modifiers.
                var totalCost = _factionLookup.GetBaseTroopUpgradeCostInPool(request.TroopReference,
                    request.TroopReference.UpgradeType + 1);

                if (!team.Resources.CanAffordCost(totalCost)) {
                    return Fail(CantAfford);
                }


                return Succeed();
            }
        }

        public class ResponseBuilder
            : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private IServerAdventureFacade _adventureFacade;

            [Inject]
            private IFactionLookup _factionLookup;

            protected override void Build(Request request, int clientID) {
                Add(new Response(request.TroopReference, request.TeamId, request.MapEntityId),
                    ResponseProcessType.Global);

                // Recomputed exactly as in the validator, so the withdrawn cost matches the
                // validated cost.
                var totalCost = _factionLookup.GetBaseTroopUpgradeCostInPool(request.TroopReference,
                    request.TroopReference.UpgradeType + 1);

                var team = _adventureFacade.Teams.Get(request.TeamId);
                foreach (var costEntry in totalCost.CostEntries) {
                    Add(new WithdrawResourceCommand.Request(team.Id, costEntry.Type, costEntry.Amount,
                        WithdrawResourceCommand.ExpenseType.Army));
                }
            }
        }

        public class Response : ICommandResponse {
            public int TeamId;
            public int MapEntityId;
            public TroopReference TroopReference;


            public Response(TroopReference reference, int teamId, int mapEntityId) {
                TeamId = teamId;
                MapEntityId = mapEntityId;
                TroopReference = reference;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            [Inject]
            ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) {
                // Moves Size units from the current tier to the next, leaving the pool's total
                // unchanged. Example: 10 Vanilla units with Size 4 become 6 Vanilla units and 4 at
                // the next tier.
                var recruitmentComponent = _adventureFacade.MapEntities.Get(response.MapEntityId).GetComponent<IRecruitmentPoolComponent>();
                recruitmentComponent.RemoveAvailableTroops(response.TroopReference.FactionIndex, response.TroopReference.UnitIndex, response.TroopReference.UpgradeType, response.TroopReference.Size);
                
                recruitmentComponent.AddAvailableTroops(response.TroopReference.FactionIndex, response.TroopReference.UnitIndex, response.TroopReference.UpgradeType + 1, response.TroopReference.Size);
            }
        }
    }
}
