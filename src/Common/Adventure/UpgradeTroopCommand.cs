/*
 * Upgrades all or part of a troop that belongs to a commander or map entity, with the team paying
 * at a map entity that has a recruitment pool. The validator works out the upgrade amount. It then
 * checks ownership, the pool type, commander adjacency for dwellings, the pool's highest offered
 * tier, cost, the upgraded maximum size and inventory room. The builder repeats the same amount
 * and cost calculations and queues follow-up commands: resource withdrawals, then either a
 * replacement of the whole troop or a shrink of the troop with the upgraded units spread over
 * existing troops and new stacks. Each new upgraded stack also emits a global Response, and its
 * executor records the stack in the team's statistics for the current round.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Map;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class UpgradeTroopCommand : ICommandContainer {
        /// <summary>
        /// Failure codes handed to Fail by the validator. UpgradeTroopsInPoolCommand uses the
        /// numbers 14 and 15 for different failures, so a code means something only together with
        /// its command.
        /// </summary>
        public const byte NotEnoughTroops = 1;
        public const byte CantAfford = 2;
        public const byte NotAllowed = 3;
        public const byte MapEntityNotFound = 9;
        public const byte MapEntityLacksRecruitmentPool = 10;
        public const byte MapEntityPurchaserIsNotACommander = 11;
        public const byte CommanderNotNextToMapEntity = 12;
        public const byte IsRallyPoint = 13;
        public const byte TroopDoesNotExist = 14;
        public const byte NoRoom = 15;
        public const byte NewMaxSizeTooLow = 16;

        public class Request : ICommandRequest {
            public int troopId;
            public TroopUpgradeType upgradeType;
            public int MapEntityId;
            public int amount;

            /// <summary>
            /// Any negative amount, including the default -1, means the whole troop. Larger amounts
            /// are clamped to the troop size by both the validator and the builder.
            /// </summary>
            public Request(int troopId, TroopUpgradeType upgradeType, int mapEntityId, int amount = -1) {
                this.troopId = troopId;
                this.upgradeType = upgradeType;
                MapEntityId = mapEntityId;
                this.amount = amount;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                var troop = _adventureFacade.Troops.Get(request.troopId);
                if (troop == null) {
                    return Fail(TroopDoesNotExist);
                }

                // Example: a troop of 20 gives 20 for amount -1, 20 for amount 50 and 5 for amount
                // 5. An amount of 0 stays 0 and fails just below.
                int amount = request.amount < 0 ? troop.Stats.Size : math.min(request.amount, troop.Stats.Size);
                if (amount == 0) {
                    return Fail(NotEnoughTroops);
                }

                var parentTeamId = _adventureFacade.GetTroopParentTeamId(troop.ParentId, troop.ParentType);
                var parentTeam = _adventureFacade.Teams.Get(parentTeamId);

                // Requests created by the server skip the check that the sending client belongs to
                // the owning team.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(parentTeamId, clientID)) {
                    return Fail(NotAllowed);
                }

                IMapEntity mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null) {
                    return Fail(MapEntityNotFound);
                }

                if (!mapEntity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPoolComponent)) {
                    return Fail(MapEntityLacksRecruitmentPool);
                }

                // A dwelling accepts only a troop led by a commander standing next to one of its
                // interaction points. A rally point pool is rejected outright. Any other pool type
                // passes with no position check.
                if (recruitmentPoolComponent is ITroopDwellingComponent troopDwelling) {
                    if (troop.ParentType != TroopParentType.Commander) {
                        return Fail(MapEntityPurchaserIsNotACommander);
                    }

                    var commander = _adventureFacade.Commanders.Get(troop.ParentId);
                    bool commanderAdjacentToDwelling = mapEntity.GetComponent<IInteractableComponent>()
                        .CalculatedInteractionPoints.Any(p => _adventureFacade.Level.AreNeighbors(commander.Position, p));

                    if (!commanderAdjacentToDwelling) {
                        return Fail(CommanderNotNextToMapEntity);
                    }
                }
                else if (recruitmentPoolComponent is IRallyPointRecruitmentPoolComponent) {
                    return Fail(IsRallyPoint);
                }

                var availableTroopUpgradeType = recruitmentPoolComponent.GetTroopUpgradeType(troop.Reference.FactionIndex, troop.Reference.UnitIndex);

                // The comparison relies on the order of the enum values: the requested tier may
                // equal the highest tier the pool offers for this faction and unit, but it may not
                // exceed it.
                if (request.upgradeType > availableTroopUpgradeType) {
                    return Fail(NotAllowed);
                }

                // The cost depends on the pool and the team as well as the amount. The builder
                // makes the identical call, so the amount withdrawn matches the amount checked
                // here.
                var totalCost = _adventureFacade.Troops.GetTotalUpgradeCost(request.upgradeType, troop, recruitmentPoolComponent, parentTeam, amount);

                if (!parentTeam.Resources.CanAffordCost(totalCost)) {
                    return Fail(CantAfford);
                }

                // Describes the upgraded stack of amount units. The parent's maximum size for that
                // upgraded type must be able to hold all of them.
                TroopReference reference = new TroopReference(troop.Reference, amount) { UpgradeType = request.upgradeType, };
                if (_adventureFacade.GetMaxTroopSize(reference, troop.ParentType, troop.ParentId) < amount) {
                    return Fail(NewMaxSizeTooLow);
                }

                // Only a partial upgrade needs inventory room, because the rest of the old troop
                // stays behind. A full upgrade replaces the troop in its own slot.
                if (amount != troop.Stats.Size) {
                    var ableToFillInventory = _adventureFacade.GetShallowTroopInventory(troop.ParentId, troop.ParentType, reference)
                        .HasRoom;

                    if (!ableToFillInventory) {
                        return Fail(NoRoom);
                    }
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private IServerAdventureFacade _adventureFacade;

            /// <summary>
            /// Relies on the validator having passed: the troop, map entity and pool are fetched
            /// without null checks.
            /// </summary>
            protected override void Build(Request request, int clientID) {
                var troop = _adventureFacade.Troops.Get(request.troopId);
                int amount = request.amount < 0 ? troop.Stats.Size : math.min(request.amount, troop.Stats.Size);

                var recruitingComponent = _adventureFacade.MapEntities.Get(request.MapEntityId)
                    .GetComponent<IRecruitmentPoolComponent>();

                ITeamState team = _adventureFacade.Teams.Get(_adventureFacade.GetTroopParentTeamId(troop.ParentId, troop.ParentType));
                var totalCost = _adventureFacade.Troops.GetTotalUpgradeCost(request.upgradeType, troop, recruitingComponent, team, amount);


                // Each cost entry becomes its own withdrawal, booked as an army expense.
                foreach (var costEntry in totalCost.CostEntries) {
                    Add(new WithdrawResourceCommand.Request(team.Id, costEntry.Type, costEntry.Amount,
                        WithdrawResourceCommand.ExpenseType.Army));
                }

                // Full upgrade: the troop is removed and re-added with the same faction, unit,
                // size and formation index but the requested tier.
                if (amount == troop.Stats.Size) {
                    Add(new RemoveTroopCommand.Request(troop.Id));
                    Add(new AddTroopCommand.Request(troop.ParentId, troop.ParentType, troop.Reference.FactionIndex,
                        troop.Reference.UnitIndex, troop.Stats.Size, request.upgradeType, troop.FormationIndex));

                    Add(new Response() {
                            TeamId = team.Id,
                            TroopReference = new TroopReference(troop.Reference.FactionIndex, troop.Reference.UnitIndex,
                                troop.Stats.Size, request.upgradeType)
                        },
                        ResponseProcessType.Global);
                }
                else {
                    //Shrink the current troop
                    Add(new IncreaseTroopSizeCommand.Request(request.troopId, -amount));

                    // All troops under the same parent are used to find free formation positions.
                    // Any parent type other than Commander or MapEntity throws.
                    var allTroopsAlignedWithCommander = troop.ParentType switch {
                        TroopParentType.Commander => _adventureFacade.Troops.GetForCommander(troop.ParentId),
                        TroopParentType.MapEntity => _adventureFacade.Troops.GetForMapEntity(troop.ParentId),
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    TroopReference newTroopReference = new TroopReference(troop.Reference, amount) {
                        UpgradeType = request.upgradeType,
                    };

                    // Splits the upgraded units into two sets. TroopsWithRoom pairs an existing
                    // troop with the number of units it can take. EmptySlotsToFill pairs a
                    // reference with the size of a new stack.
                    var shallowTroopInventory = _adventureFacade.GetShallowTroopInventory(troop.ParentId, troop.ParentType, newTroopReference);

                    // Free formation indices are queued, and each new stack below takes the next
                    // one in turn.
                    Queue<int> allAvailableFormationIndices = new Queue<int>( BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(allTroopsAlignedWithCommander)));
                    // Units merged into existing troops emit no Response. Only new stacks below
                    // are recorded in the statistics.
                    foreach (var tuple in shallowTroopInventory.TroopsWithRoom) {
                        Add(new IncreaseTroopSizeCommand.Request(tuple.Item1.Id, tuple.Item2));
                    }

                    foreach (var tuple in shallowTroopInventory.EmptySlotsToFill) {
                        Add(new AddTroopCommand.Request(troop.ParentId, troop.ParentType, tuple.Item1.FactionIndex,
                            tuple.Item1.UnitIndex, tuple.Item2, request.upgradeType,
                            allAvailableFormationIndices.Dequeue()));

                        Add(new Response() {
                                TeamId = team.Id,
                                TroopReference = new TroopReference(tuple.Item1.FactionIndex, tuple.Item1.UnitIndex, tuple.Item2,
                                    request.upgradeType)
                            },
                            ResponseProcessType.Global);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Sent globally, so every client runs the executor. It names the team and the upgraded
        /// stack.
        /// </summary>
        public class Response : ICommandResponse {
            public int TeamId;
            public TroopReference TroopReference;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            [Inject]
            ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Appends the upgraded stack to the TroopUpgrades list in the team's statistics for
            /// the current round.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) {
                _adventureFacade.Teams.Get(response.TeamId).Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound)
                    .TroopUpgrades.Add(response.TroopReference);
            }
        }
    }
}
