/*
 * Turns penalties into the command requests that carry them out. GetPenaltyData resolves each
 * entry of a penalty into a data container. GetRequestForPenalty maps one container to zero or
 * more requests aimed at the recipient's team: resource withdrawals, building destructions,
 * hostile spawns or recruitment-pool reductions. Hostile spawns go through helpers that first
 * collect the commanders to spawn around and then pick spawn points next to each one. Requests are
 * only built and returned here; this class does not send them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Global;

namespace SongsOfConquest.Common.Penalties
{
    public static class RuntimePenaltyUtilities
    {
        /// <summary>
        /// Passes the same seed to every entry and keeps the entries in their original order.
        /// </summary>
        public static List<RuntimePenaltyDataContainer> GetPenaltyData(this RuntimePenalty penalty, int randomSeed)
        {
            return penalty.PenaltyDataList.Select(t => t.ExtractPenaltyData(randomSeed)).ToList();
        }
        
        /// <summary>
        /// Each case resolves the recipient to a team id through adventureFacade.Bacterias. A
        /// ReduceRecruitmentPool penalty with no troops returns an empty list after logging an
        /// error.
        /// </summary>
        public static List<ICommandRequest> GetRequestForPenalty(this RuntimePenaltyDataContainer penaltyContainer,
            IBacteriaOwner penaltyRecipient, IJsonSerializer jsonSerializer, ICommonAdventureFacade adventureFacade, IArmyFactory armyFactory)
        {
            List<ICommandRequest> requestsToSend = new List<ICommandRequest>();
            switch (penaltyContainer.PenaltyType)
            {
                case RuntimePenaltyType.LoseResource: {
                    var penaltyData = (RuntimePenaltyLoseResource) penaltyContainer.PenaltyData;

                    int teamIdForRecipient = adventureFacade.Bacterias.GetTeamIdForOwner(penaltyRecipient);
                    int ownerResourceAmount = adventureFacade.Teams.Get(teamIdForRecipient).Resources
                        .GetResource(penaltyData.Type).Amount;
                    
                    // Don't withdraw more than the owner has, since this will cause our invariant to be false
                    // for withdrawing more then we have
                    int amountToWithdraw = Mathf.Min(ownerResourceAmount, penaltyData.AmountMinMax.max);
                    
                    // With 30 owned and a maximum of 50, 30 is withdrawn; with 80 owned, 50 is
                    // withdrawn. The minimum of AmountMinMax is not used.
                    requestsToSend.Add(
                        new WithdrawResourceCommand.Request(teamIdForRecipient, penaltyData.Type, amountToWithdraw, WithdrawResourceCommand.ExpenseType.Penalty)
                    );
                    
                    break;
                }
                case RuntimePenaltyType.DestroyOwnedBuilding: {
                    var penaltyData = (RuntimePenaltyDestroyOwnedBuilding) penaltyContainer.PenaltyData;
                    
                    int teamIdForRecipient = adventureFacade.Bacterias.GetTeamIdForOwner(penaltyRecipient);
                    // Takes the team's buildings of that blueprint in the order the facade returns
                    // them, casting the blueprint value to the ushort type id that the facade
                    // takes.
                    var buildingEntities = adventureFacade.MapEntities.GetAllOwnedEntitiesOfType(teamIdForRecipient, (ushort)penaltyData.BuildingToDestroy).ToArray();

                    for (int i = 0; i < buildingEntities.Length; i++)
                    {
                        // Without DestroyAll the loop stops after Amount requests: with Amount 2
                        // and five buildings, the first two are destroyed, and with one building
                        // only that one is. With DestroyAll, every building gets a request.
                        if (!penaltyData.DestroyAll && i >= penaltyData.Amount)
                        {
                            break;
                        }
                        requestsToSend.Add(
                            new DestroyMapEntityCommand.Request(buildingEntities[i].Id, DestroyReason.None)
                        );
                    }
                    break;
                }
                
                case RuntimePenaltyType.CreateHostile: {
                    CreateHostilesPenalty(penaltyContainer, penaltyRecipient, jsonSerializer, adventureFacade, requestsToSend);
                    break;
                }
                case RuntimePenaltyType.CreateRandomHostile: {
                    CreateRandomHostilesPenalty(penaltyContainer, penaltyRecipient, jsonSerializer, adventureFacade, requestsToSend, armyFactory);
                    break;
                }
                
                case RuntimePenaltyType.ReduceRecruitmentPool:
                {
                    RuntimePenaltyReduceRecruitmentPool penaltyData = (RuntimePenaltyReduceRecruitmentPool)penaltyContainer.PenaltyData;
                    
                    if (penaltyData.TroopsToReduce.Count == 0)
                    {
                        Debug.LogError("Troop penalty to reduce troops has no troops setup! You'll need to fix this!");
                    }
                    else
                    {
                        ITeamState recipientTeam = adventureFacade.Teams.Get(adventureFacade.Bacterias.GetTeamIdForOwner(penaltyRecipient));
                        
                        // Visits the recruitment pool component of every entity the team owns that
                        // has one.
                        foreach (IRecruitmentPoolComponent pool in adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<IRecruitmentPoolComponent>(recipientTeam.Id).Select(x=>x.GetComponent<IRecruitmentPoolComponent>()))
                        {
                            if (pool is IRallyPointRecruitmentPoolComponent || pool is IBuildingRecruitmentPoolComponent)
                            {
                                // If the pool is a rally point pool or a IBuildingRecruitmentPoolComponent, then skip.
                                // Rally point pools should never be reduced and neither should IBuildingRecruitmentPoolComponents
                                continue;
                            }
                            
                            List<TroopReference> troopsToDecrement = new List<TroopReference>();
                            foreach (TroopReference entryTroopRef in pool.AllEntries)
                            {
                                // Only entries contained in TroopsToReduce are reduced. The amount
                                // removed is the entry size times Percentage, rounded, so a size
                                // of 12 at 0.25 removes 3.
                                if (penaltyData.TroopsToReduce.Contains(entryTroopRef))
                                {
                                    int sizeToRemove = Mathf.RoundToInt(entryTroopRef.Size * penaltyData.Percentage);
                                    troopsToDecrement.Add(new TroopReference(entryTroopRef, sizeToRemove));
                                }
                            }
                            
                            // A request is added for every pool that is not skipped, even when no
                            // entry matched and the list is empty.
                            requestsToSend.Add(new RemoveFromRecruitmentPoolCommand.Request(troopsToDecrement, pool.MapEntity.Id));
                        }
                    }
                    break;
                }
                default:
                    // A penalty type without a case throws here instead of producing an empty
                    // list.
                    throw new NotImplementedException("Missing implementation for penalty type of " + penaltyContainer.PenaltyType);
            }

            return requestsToSend;
        }

        /// <summary>
        /// Handles only AroundWielders. RandomBetweenVictimAndTarget and any other location throw
        /// InvalidOperationException before any request is added.
        /// </summary>
        private static void CreateHostilesPenalty(RuntimePenaltyDataContainer penaltyContainer,
            IBacteriaOwner penaltyRecipient, IJsonSerializer jsonSerializer,
            ICommonAdventureFacade adventureFacade,
            List<ICommandRequest> requests)
        {
            RuntimePenaltyCreateHostile penaltyData = (RuntimePenaltyCreateHostile) penaltyContainer.PenaltyData;

            switch (penaltyData.SpawnLocation)
            {
                case RuntimePenaltyHostileSpawnLocation.AroundWielders: {
                    List<ICommanderState> commandersOfRecipientTeam = GetCommandersForPenaltyRecipient(penaltyRecipient, adventureFacade);
                    requests.AddRange(CreateHostilesAroundCommander(penaltyData, commandersOfRecipientTeam, adventureFacade));
                    break;
                }
                case RuntimePenaltyHostileSpawnLocation.RandomBetweenVictimAndTarget: {
                    throw new InvalidOperationException($"{penaltyData.SpawnLocation} is unsupported when spawning hostiles. Programming needed!");
                }
                default: {
                    throw new InvalidOperationException($"{penaltyData.SpawnLocation} is unsupported when spawning hostiles. Programming needed!");
                }
            }
        }
        
        /// <summary>
        /// Uses the same dispatch as CreateHostilesPenalty, but the troops come from an army
        /// generated by armyFactory instead of fixed slots.
        /// </summary>
        private static void CreateRandomHostilesPenalty(RuntimePenaltyDataContainer penaltyContainer,
            IBacteriaOwner penaltyRecipient, IJsonSerializer jsonSerializer,
            ICommonAdventureFacade adventureFacade,
            List<ICommandRequest> requests, IArmyFactory armyFactory)
        {
            RuntimePenaltyCreateRandomHostile penaltyData = (RuntimePenaltyCreateRandomHostile) penaltyContainer.PenaltyData;

            switch (penaltyData.SpawnLocation)
            {
                case RuntimePenaltyHostileSpawnLocation.AroundWielders: {
                    List<ICommanderState> commandersOfRecipientTeam = GetCommandersForPenaltyRecipient(penaltyRecipient, adventureFacade);
                    requests.AddRange(CreateRandomHostilesAroundCommander(penaltyData, commandersOfRecipientTeam, adventureFacade, armyFactory));
                    break;
                }
                case RuntimePenaltyHostileSpawnLocation.RandomBetweenVictimAndTarget: {
                    throw new InvalidOperationException($"{penaltyData.SpawnLocation} is unsupported when spawning hostiles. Programming needed!");
                }
                default: {
                    throw new InvalidOperationException($"{penaltyData.SpawnLocation} is unsupported when spawning hostiles. Programming needed!");
                }
            }
        }

        /// <summary>
        /// A commander recipient yields only itself. A team recipient yields all of that team's
        /// commanders, and if it has none, no hostiles are spawned. Any other recipient type
        /// throws.
        /// </summary>
        private static List<ICommanderState> GetCommandersForPenaltyRecipient(IBacteriaOwner penaltyRecipient, ICommonAdventureFacade adventureFacade)
        {
            List<ICommanderState> commanders = new List<ICommanderState>(); 
            if (penaltyRecipient is ICommanderState commanderState)
            {
                commanders.Add(commanderState);
            }
            else if (penaltyRecipient is ITeamState teamState)
            {
                commanders.AddRange(adventureFacade.Commanders.GetForTeam(teamState.Id));
            }
            else
            {
                throw new InvalidOperationException($"{penaltyRecipient.GetType()} is unsupported recipient when spawning hostiles. Programming needed!");
            }

            return commanders;
        }
        
        private static List<ICommandRequest> CreateRandomHostilesAroundCommander(RuntimePenaltyCreateRandomHostile hostilePenalty, List<ICommanderState> commanders, ICommonAdventureFacade adventureFacade, IArmyFactory armyFactory)
        {
            // Collects every spawn point chosen in this call, zero results included, and passes it
            // to each later search, so points picked around one commander are seen when searching
            // around the next.
            List<Vector2Int> positions = new List<Vector2Int>();
            List<ICommandRequest> requests = new List<ICommandRequest>();
            
            CommanderReference neutralCommanderRef = new CommanderReference(NeutralCommanderTypes.None);
            
            // The army is created once per call, so every hostile spawned around every commander
            // gets the same Troops.
            ArmyReference armyReference = armyFactory.Create(hostilePenalty.MaxCost, 
                hostilePenalty.Faction.FactionIndex,
                hostilePenalty.Tier.ToArray(),
                hostilePenalty.TroopCount, new[] {hostilePenalty.MaxUpgradeType});

            foreach (ICommanderState commander in commanders)
            {
                // Searches for AmountOfHostiles spawn points per commander: 2 hostiles with 3
                // commanders means 6 searches and at most 6 requests.
                for (int i = 0; i < hostilePenalty.AmountOfHostiles; i++)
                {
                    Vector2Int validPos = adventureFacade.Level.TryGetSpawnPoint(commander.Position,
                        CommonLevelFacade.DefaultMapEntityAroundCommanderSearchOrder, positions, commander.TeamId);
                    positions.Add(validPos);

                    // A zero position produces no request, although it was already added to
                    // positions above.
                    if (validPos != Vector2Int.zero)
                    {
                        requests.Add(new CreateHostileCommand.Request()
                        {
                            BattleMapName = hostilePenalty.BattleMapName,
                            Commander = neutralCommanderRef,
                            Position = validPos,
                            Troops = armyReference.Troops,
                        });
                    }
                }
            }

            return requests;
        }

        private static List<ICommandRequest> CreateHostilesAroundCommander(RuntimePenaltyCreateHostile hostilePenalty, List<ICommanderState> commanders, ICommonAdventureFacade adventureFacade)
        {
            List<Vector2Int> positions = new List<Vector2Int>();
            List<ICommandRequest> requests = new List<ICommandRequest>();
            
            // The nine fixed troop slots become one array that every request built below shares.
            TroopReference[] troopReferences = new[]
            {
                hostilePenalty.Troop1,
                hostilePenalty.Troop2,
                hostilePenalty.Troop3,
                hostilePenalty.Troop4,
                hostilePenalty.Troop5,
                hostilePenalty.Troop6,
                hostilePenalty.Troop7,
                hostilePenalty.Troop8,
                hostilePenalty.Troop9
            };
            CommanderReference neutralCommanderRef = new CommanderReference(NeutralCommanderTypes.None);

            foreach (ICommanderState commander in commanders)
            {
                // Uses the same loop per commander as CreateRandomHostilesAroundCommander, with
                // the same shared positions list and the same skipping of zero positions.
                for (int i = 0; i < hostilePenalty.AmountOfHostiles; i++)
                {
                    Vector2Int validPos = adventureFacade.Level.TryGetSpawnPoint(commander.Position,
                        CommonLevelFacade.DefaultMapEntityAroundCommanderSearchOrder, positions, commander.TeamId);
                    positions.Add(validPos);

                    if (validPos != Vector2Int.zero)
                    {
                        requests.Add(new CreateHostileCommand.Request()
                        {
                            BattleMapName = hostilePenalty.BattleMapName,
                            Commander = neutralCommanderRef,
                            Position = validPos,
                            Troops = troopReferences,
                        });
                    }
                }
            }

            return requests;
        }
    }
}
