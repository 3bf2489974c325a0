/*
 * Buys troops for a troop parent from a recruiting map entity, or spawns them for free. The
 * validator runs its checks in a fixed order: free-mode permission, ownership, sender, purchase
 * count, the recruiting entity, dwelling adjacency, pool stock, affordability and room. Its static
 * form lets other code reuse the checks with the server checks skipped. The builder changes
 * nothing directly: it queues AddTroopCommand requests for empty slots, IncreaseTroopSizeCommand
 * requests for troops with room, a pool removal, resource withdrawals, and then a summary
 * response. That response's executor only records default-mode purchases in the owner's round
 * statistics.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class BuyTroopsCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes passed to Fail, so callers can tell which check rejected the request.
        /// </summary>
        public const byte OnlyServerCanBuyForFree = 1;
        public const byte NoOwnerFound = 2;
        public const byte InvalidSource = 3;
        public const byte InvalidPurchaseCount = 4;
        public const byte NotEnoughInRecruitmentPool = 5;
        public const byte CantAfford = 6;
        public const byte NoRoom = 7;
        public const byte MapEntityNotFound = 9;
        public const byte MapEntityLacksRecruitmentPool = 10;
        public const byte MapEntityPurchaserIsNotACommander = 11;
        public const byte CommanderNotNextToMapEntity = 12;

        /// <summary>
        /// Default costs resources and draws from a recruitment pool. ForFree skips the stock and
        /// cost checks and the withdrawals, but still needs an entity with a pool and removes units
        /// from that pool. FreeSpawn also skips everything tied to the map entity.
        /// </summary>
        public enum PurchaseMode
        {
            Default,
            ForFree,
            FreeSpawn,
        }

        private static bool GetIsFree(PurchaseMode mode)
        {
            return mode == PurchaseMode.ForFree || mode == PurchaseMode.FreeSpawn;
        }

        public class Request : ICommandRequest
        {
            public int ParentId;
            public TroopParentType ParentType;
            public TroopReference[] TroopsToPurchase;
            public int MapEntityId;
            public PurchaseMode Mode;
            public Request(int parentId, TroopParentType parentType, TroopReference[] troopsToPurchase, int mapEntityId, PurchaseMode mode = PurchaseMode.Default)
            {
                ParentId = parentId;
                ParentType = parentType;
                TroopsToPurchase = troopsToPurchase;
                MapEntityId = mapEntityId;
                Mode = mode;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return Validate(_adventureFacade, request, clientID, info);
            }

            /// <summary>
            /// Static so that other code can run the same checks with its own facade. When
            /// skipServerChecks is set, the info is marked as server-created, which lets free modes
            /// and requests for other teams through.
            /// </summary>
            public static ValidationResult Validate(ICommonAdventureFacade adventureFacade, Request request, int clientID, ValidationInfo info, bool skipServerChecks = false)
            {
                if (skipServerChecks)
                {
                    info.isServerCreatedRequest = true;
                }
                
                if (GetIsFree(request.Mode) && !info.isServerCreatedRequest)
                {
                    return Fail(OnlyServerCanBuyForFree);
                }
                
                // -1 means the parent has no owning team; the checks below need that owner for its
                // clients and resources.
                var troopParentTeamId = adventureFacade.GetTroopParentTeamId(request.ParentId, request.ParentType);
                if (troopParentTeamId == -1)
                {
                    return Fail(NoOwnerFound);
                }

                var owner = adventureFacade.Teams.Get(troopParentTeamId);
                var doesRequestHaveCorrectClientIDForOwner = adventureFacade.Teams.GetContainsClient(owner.Id,clientID);
                // A server request skips the client check, so it can buy for any team.
                bool wasRequestMadeByUsOrServer = info.isServerCreatedRequest || doesRequestHaveCorrectClientIDForOwner;
                if (!wasRequestMadeByUsOrServer)
                {
                    return Fail(InvalidSource);
                }

                if (request.TroopsToPurchase.Length == 0)
                {
                    return Fail(InvalidPurchaseCount);
                }

                // FreeSpawn has no source, so every map entity, pool and cost check is skipped.
                if (request.Mode != PurchaseMode.FreeSpawn)
                {
                    var recruitableMapEntity = adventureFacade.MapEntities.Get(request.MapEntityId);
                    if (recruitableMapEntity == null)
                    {
                        return Fail(MapEntityNotFound);
                    }
                    
                    if (!recruitableMapEntity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPool))
                    {
                        return Fail(MapEntityLacksRecruitmentPool);
                    }

                    // A dwelling also requires the buyer to be a commander standing next to one of
                    // the entity's interaction points; other entities with a pool skip this check.
                    if (recruitableMapEntity.HasComponent<ITroopDwellingComponent>())
                    {
                        if (request.ParentType != TroopParentType.Commander)
                        {
                            return Fail(MapEntityPurchaserIsNotACommander);
                        }

                        var commander = adventureFacade.Commanders.Get(request.ParentId);
                        if (!recruitableMapEntity.GetComponent<IInteractableComponent>().
                            CalculatedInteractionPoints.Any(p => adventureFacade.Level.AreNeighbors(commander.Position, p)))
                        {
                            return Fail(CommanderNotNextToMapEntity);
                        }
                    }

                    // Free modes still need a recruiting entity, but they skip both the stock
                    // check and the price check.
                    if (!GetIsFree(request.Mode) && !recruitmentPool.HasEnoughInRecruitmentPool(request.TroopsToPurchase))
                    {
                        return Fail(NotEnoughInRecruitmentPool);
                    }

                    if (!GetIsFree(request.Mode) && !owner.Resources.CanAffordCost(adventureFacade.Troops.GetTotalPurchaseCost(request.TroopsToPurchase, recruitmentPool, owner)))
                    {
                        return Fail(CantAfford);
                    }
                }

                // The room check runs in every mode, FreeSpawn included, on the same shallow
                // inventory the builder later turns into slot fills.
                var shallowTroopInventory = adventureFacade.GetShallowTroopInventory(request.ParentId, request.ParentType, request.TroopsToPurchase);
                if (!shallowTroopInventory.HasRoom)
                {
                    return Fail(NoRoom);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Owner and inventory are looked up again with the same facade calls the validator
                // used.
                var owner = _adventureFacade.Teams.Get(_adventureFacade.GetTroopParentTeamId(request.ParentId, request.ParentType)); 
                var childTroops = _adventureFacade.GetChildTroops(request.ParentId, request.ParentType).ToArray();
                var shallowTroopInventory = _adventureFacade.GetShallowTroopInventory(request.ParentId, request.ParentType, request.TroopsToPurchase);

                // Free formation indices are handed out in the order BattleMapUtility returns
                // them, one per empty slot. Dequeue throws if there are more empty slots than free
                // indices.
                var availableFormations = new Queue<int>(BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(childTroops)));
                // Totals, per troop reference, the units placed across new slots and existing
                // troops; these totals become the pool removal. Example: 5 of one unit split as 3
                // in a new slot and 2 added to an existing troop totals 5.
                var fillValues = new Dictionary<TroopReference, int>();
                foreach (var unit in shallowTroopInventory.EmptySlotsToFill)
                {
                    var reference = unit.Item1;
                    Add(new AddTroopCommand.Request(request.ParentId, request.ParentType, unit.Item1.FactionIndex, unit.Item1.UnitIndex, unit.Item2, unit.Item1.UpgradeType, availableFormations.Dequeue()));
                    fillValues[reference] = fillValues.TryGetValue(reference, out var existingValue) ? existingValue + unit.Item2 : unit.Item2;
                }

                foreach (var unit in shallowTroopInventory.TroopsWithRoom)
                {
                    var reference = unit.Item1.Reference;
                    Add(new IncreaseTroopSizeCommand.Request(unit.Item1.Id, unit.Item2));
                    fillValues[reference] = fillValues.TryGetValue(reference, out var existingValue) ? existingValue + unit.Item2 : unit.Item2;
                }

                // The cost is first computed without a pool, so FreeSpawn, which has no map
                // entity, still gets one. Other modes replace it with a cost computed against the
                // entity's pool.
                var totalCost = _adventureFacade.Troops.GetTotalPurchaseCost(request.TroopsToPurchase, null, owner);
                if (request.Mode != PurchaseMode.FreeSpawn)
                {
                    var recruitmentPool = _adventureFacade.MapEntities.Get(request.MapEntityId).GetComponent<IRecruitmentPoolComponent>();
                    var toRemoveFromRecruitmentPool = new List<TroopReference>();
                    
                    // Mathf.Max clamps each total at zero before it goes into the removal request.
                    foreach (var key in fillValues.Keys) 
                        toRemoveFromRecruitmentPool.Add(new TroopReference(key, Mathf.Max(0, fillValues[key])));
                    Add(new RemoveFromRecruitmentPoolCommand.Request(toRemoveFromRecruitmentPool, request.MapEntityId));
                    totalCost = _adventureFacade.Troops.GetTotalPurchaseCost(request.TroopsToPurchase, recruitmentPool, owner);
                }
                
                // One withdrawal per cost entry, tagged as an army expense. Free modes withdraw
                // nothing, even though the response still carries the cost.
                if (!GetIsFree(request.Mode))
                {
                    for (int i = 0; i < totalCost.CostEntries.Count; i++)
                    {
                        var entry = totalCost.CostEntries[i];
                        Add(new WithdrawResourceCommand.Request(owner.Id, entry.Type, entry.Amount,
                            WithdrawResourceCommand.ExpenseType.Army));
                    }
                }

                Add(new Response
                {
                    Cost = totalCost,
                    ParentId = request.ParentId,
                    ParentType = request.ParentType,
                    TroopsToPurchase = request.TroopsToPurchase,
                    Mode = request.Mode
                });
            }
        }

        [System.Serializable]
        public class Response : ICommandResponse
        {
            public Cost Cost;
            public int ParentId;
            public TroopParentType ParentType;
            public TroopReference[] TroopsToPurchase;
            public PurchaseMode Mode;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var ownerId = _adventureFacade.GetTroopParentTeamId(response.ParentId, response.ParentType); 
                var owner = _adventureFacade.Teams.Get(ownerId);
                // Only Default purchases count toward statistics, one entry per requested
                // reference in the current round.
                if (response.Mode == PurchaseMode.Default) 
                {
                    foreach (var purchasedTroop in response.TroopsToPurchase)
                    {
                        owner.Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound).TroopPurchases.Add(purchasedTroop); 
                    }
                } 
            }
        }
    }
}
