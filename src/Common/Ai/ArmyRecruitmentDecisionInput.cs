/*
 * Builds and caches a recruitment plan for each receiver/source pair, listing which troops the AI
 * should buy, move into empty slots, swap, top up by transfer or purchase, and upgrade. Create
 * checks the key first. For a commander receiver it searches for the highest-need army among its
 * own troops plus what the source offers, then derives each action list from that army in a fixed
 * order. A map entity recruiting into itself instead gets a greedy, budget-limited purchase list
 * drawn from one team wallet. Need scores come from pooled TroopNeedCalculator and
 * ArmyNeedCalculator instances, and the public helpers read plans back to answer relevance,
 * affordability, cost and swap questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Collections;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Unit;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Cost = SongsOfConquest.Common.Economy.Cost;

namespace SongsOfConquest.Common.Ai
{
		/// <summary>
		/// The cache key is (receiver id, receiver type, source id, source type) and the value is a
		/// Data plan built by Create; both invalidation policy lists are handed straight to the
		/// base cache.
		/// </summary>
		public class ArmyRecruitmentDecisionInput : AbstractDecisionInputCache<(int parentId, TroopParentType parentType, int purchaseFromId, TroopParentType purchaseFromType), ArmyRecruitmentDecisionInput.Data>
		{
				/// <summary>
				/// Priority handed to PriorityBudget.ResourcesAvailable when a map entity recruits
				/// into itself; the commander-facing affordability check asks the decision input
				/// for its recruitment priority instead.
				/// </summary>
				private const uint RecruitmentArmyPriority = 70;

				[Inject] private ICommonAdventureFacade _adventureFacade;
				[Inject] private IFactionLookup _factionLookup;
				[Inject] private IAiPool _aiPool;
				[Inject] private AdventureDecisionInput _decisionInput;
				[Inject] private PriorityBudget _budget;
				
				/// <summary>
				/// Returned for every rejected key, with FoundNewArmy false and a null swap record,
				/// whereas plans built by Create always carry a TroopSwapData.
				/// </summary>
				private readonly Data EmptyData = new Data(Enumerable.Empty<PotentialArmyMember>(), false, Enumerable.Empty<ITroopState>(), Enumerable.Empty<TroopTransferData>(), Enumerable.Empty<TroopReference>(), Enumerable.Empty<TroopReference>(), Enumerable.Empty<ITroopState>(), null);

				public ArmyRecruitmentDecisionInput(List<IInvalidationPolicy<(int parentId, TroopParentType parentType, int purchaseFromId, TroopParentType purchaseFromType)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
				{
				}

				/// <summary>
				/// Only three shapes are accepted: commander from commander, commander from map
				/// entity, and a map entity recruiting into itself with the same id on both sides.
				/// A garrison on either side, a commander giving to a map entity, or two different
				/// map entities logs an error and yields EmptyData rather than throwing.
				/// </summary>
				protected override Data Create((int parentId, TroopParentType parentType, int purchaseFromId, TroopParentType purchaseFromType) key)
				{
						if (key.purchaseFromType == TroopParentType.Garrison || key.parentType == TroopParentType.Garrison)
						{
								UnityEngine.Debug.LogError($"Garrison type parents not supported in {nameof(ArmyRecruitmentDecisionInput)}");
								return EmptyData;
						}

						if (key.purchaseFromType == TroopParentType.Commander && key.parentType == TroopParentType.MapEntity)
						{
								UnityEngine.Debug.LogError($"Non-supported parameter combination. Giving parent cannot be {TroopParentType.Commander} when receiver is {TroopParentType.MapEntity} in {nameof(ArmyRecruitmentDecisionInput)}");
								return EmptyData;
						}

						if (key.purchaseFromType == TroopParentType.MapEntity && key.parentType == TroopParentType.MapEntity && key.purchaseFromId != key.parentId)
						{
								UnityEngine.Debug.LogError($"Non-supported parameter combination. When both parents are {TroopParentType.MapEntity}, the parent id has to be the same since the AI does not support recruiting between different map entities {nameof(ArmyRecruitmentDecisionInput)}");
								return EmptyData;
						}
						
						var currentTroopStates = _adventureFacade.Commanders.GetArmy(key.parentId);
						var bestArmy = Enumerable.Empty<PotentialArmyMember>();
						// Defaults for every list a branch leaves unfilled, so the Data built
						// below never holds a null swap record.
						var troopStateSwap = new TroopSwapData(Enumerable.Empty<ITroopState>(), Enumerable.Empty<ITroopState>(), Enumerable.Empty<ITroopState>());
						var troopsTransferedToFullCapacityCommander = Enumerable.Empty<TroopTransferData>();
						var troopsToBuy = Enumerable.Empty<TroopReference>();
						var troopsToBuyFullCapacity = Enumerable.Empty<TroopReference>();
						var troopsToMoveToEmptySlot = Enumerable.Empty<ITroopState>();
						var upgradableTroops = Enumerable.Empty<ITroopState>();
						
						bool foundNewArmy = false;
						Data data;
						switch (key.parentType)
						{
								case TroopParentType.Commander:
								{
										var receivingCommander = _adventureFacade.Commanders.Get(key.parentId);

										// The source decides the candidate pool: a commander
										// contributes its stacks, a map entity its pool entries
										// and stored troops. The result is sorted lazily by need,
										// so every later enumeration of bestArmy re-scores and
										// re-sorts it.
										bestArmy = key.purchaseFromType switch
										{
												TroopParentType.Commander => FindMostValuableArmyComposition(receivingCommander, _adventureFacade.Commanders.Get(key.purchaseFromId)),
												TroopParentType.MapEntity => FindMostValuableArmyComposition(receivingCommander, _adventureFacade.MapEntities.Get(key.purchaseFromId)),
												_                         => throw new ArgumentOutOfRangeException()
										};
										// True when the chosen army brings in a member the
										// receiver does not own or resizes one it does.
										foundNewArmy = FoundNewArmy(bestArmy, receivingCommander, currentTroopStates);
										if (foundNewArmy)
										{
												// Order matters: buys and empty-slot moves come
												// first because the swap step skips already-moving
												// troops and trims against the buy count, and the
												// transfer step then skips any source stack listed
												// to move or swap whole.
												troopsToBuy = FilterTroopsToBuy(receivingCommander, bestArmy);
												troopsToMoveToEmptySlot = FilterTroopsToMoveToEmptySlot(receivingCommander, bestArmy);
												troopStateSwap = FilterTroopsToSwap(receivingCommander, bestArmy, troopsToBuy, troopsToMoveToEmptySlot);
												troopsTransferedToFullCapacityCommander = FilterTroopsToTopUpThroughTransfer(receivingCommander, key.purchaseFromId, key.purchaseFromType, bestArmy, troopsToMoveToEmptySlot, troopStateSwap);
												troopsToBuyFullCapacity = FilterTroopsToTopUpThroughPurchase(receivingCommander, key.purchaseFromId, key.purchaseFromType, bestArmy);
												upgradableTroops = FilterTroopsToUpgrade(key.purchaseFromId, key.purchaseFromType, bestArmy);
										}
										else
										{
												// The composition is unchanged, so no move or swap
												// lists exist to exclude from transfers.
												troopsTransferedToFullCapacityCommander = FilterTroopsToTopUpThroughTransfer(receivingCommander, key.purchaseFromId, key.purchaseFromType, bestArmy);
												troopsToBuyFullCapacity = FilterTroopsToTopUpThroughPurchase(receivingCommander, key.purchaseFromId, key.purchaseFromType, bestArmy);
												upgradableTroops = FilterTroopsToUpgrade(key.purchaseFromId, key.purchaseFromType, bestArmy);
												// Reset here so that FoundNewArmy reports any useful
												// action (top-up or upgrade), not only a changed
												// composition.
												foundNewArmy = troopsToBuyFullCapacity.Any() || troopsTransferedToFullCapacityCommander.Any() || upgradableTroops.Any();
										}

										break;
								}
								case TroopParentType.MapEntity:
								{
										// Past the checks above the source is the receiver itself,
										// so this is the team that claimed the recruiting entity.
										var teamId = _adventureFacade.MapEntities.Get(key.purchaseFromId).GetComponent<IClaimableComponent>().TeamId;
										var team = _adventureFacade.Teams.Get(teamId);
										// One wallet feeds both purchase planners.
										// GetBestAffordableTroops withdraws from it first, so
										// top-up purchases are sized from what remains after new
										// stacks are paid for.
										var teamWallet = _budget.ResourcesAvailable(team, RecruitmentArmyPriority);
										
										troopsToBuy = GetBestAffordableTroops(key.parentId, key.parentType, key.purchaseFromId, currentTroopStates, teamWallet);
										troopsTransferedToFullCapacityCommander = TopUpThroughTransfer(key.parentId, key.parentType, key.purchaseFromId, currentTroopStates);
										troopsToBuyFullCapacity = TopUpThroughPurchase(key.purchaseFromId, team, currentTroopStates, teamWallet);
										upgradableTroops = GetUpgradable(key.purchaseFromId, currentTroopStates);
										break;
								}
						}
						
						data = new Data(bestArmy, foundNewArmy, upgradableTroops, troopsTransferedToFullCapacityCommander, troopsToBuyFullCapacity, troopsToBuy, troopsToMoveToEmptySlot, troopStateSwap);
						// Validation runs only for commander receivers. Its boolean result is not
						// used here, so failures show up only as logged errors.
						if (key.parentType == TroopParentType.Commander)
						{
								var receivingCommander = _adventureFacade.Commanders.Get(key.parentId);

								if (key.purchaseFromType == TroopParentType.Commander)
								{
										var givingCommander = _adventureFacade.Commanders.Get(key.purchaseFromId);
										data.SanityCheck(_decisionInput, receivingCommander, givingCommander);
								}
								
								if (key.purchaseFromType == TroopParentType.MapEntity)
								{
										var givingMapEntity = _adventureFacade.MapEntities.Get(key.purchaseFromId);
										data.SanityCheck(_decisionInput, receivingCommander, null, givingMapEntity);
								}
						}
						return data;
				}

				/// <summary>
				/// Walks the proposed army in order. A member not recruited by this commander means
				/// something joins, so the method returns true at once. For an owned member, the
				/// current stack with the same id is compared by size: equal moves on, different
				/// returns true. Example: current {A:10}, proposed {A:10} gives false; proposed
				/// {A:10, new B} gives true at B.
				/// </summary>
				private bool FoundNewArmy(IEnumerable<PotentialArmyMember> potentialArmy, ICommanderState commander, IEnumerable<ITroopState> currentTroopStates)
				{
						foreach (var potential in potentialArmy)
						{
								if (!potential.IsRecruitedBy(commander.Id))
								{
										return true;
								}
								
								foreach (var current in currentTroopStates)
								{
										if (potential.State.Id == current.Id)
										{
												if (current.Stats.Size == potential.State.Stats.Size)
												{
														break;
												}
												else
												{
														return true;
												}
										}
								}
						}
						
						return false;
				}

				/// <summary>
				/// Prices one unit through the facade and asks how many whole units the resources
				/// cover; 0 means not even one unit is affordable.
				/// </summary>
				public int AffordableAmountForPurchase(
								TroopReference troop, 
								ITeamResourcesState resources, 
								IRecruitmentPoolComponent recruitmentPool, 
								ITeamState buyingTeam)
				{
						return _adventureFacade.Troops.GetTotalPurchaseCost(troop, recruitmentPool, buyingTeam, 1).GetAffordableAmount(resources.GetAllResources());
				}

				/// <summary>
				/// Sums every planned purchase and top-up purchase at its planned size, plus each
				/// upgrade, all priced through this entity's recruitment pool. Transfers, moves and
				/// swaps cost nothing here. Logs and returns null when the entity has no
				/// recruitment pool.
				/// </summary>
				public Cost GetCost(Data armyRecruitment, IMapEntity buyFromEntity, ITeamState buyingTeam)
				{
						if (!buyFromEntity.TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPoolComponent))
						{
								UnityEngine.Debug.Log($"Map entity with Id: {buyFromEntity.Id} does not have a recruitment pool. Unable to determine cost");
								return null;
						}
						
						var costAggregator = new Cost();
						foreach (var troopToBuy in armyRecruitment.TroopsToBuy)
						{
								costAggregator.Append(_adventureFacade.Troops.GetTotalPurchaseCost(troopToBuy, recruitmentPoolComponent, buyingTeam, troopToBuy.Size));
						}
						
						foreach (var troopToTopUpThroughPurchase in armyRecruitment.TroopsToTopUpThroughPurchase)
						{
								costAggregator.Append(_adventureFacade.Troops.GetTotalPurchaseCost(troopToTopUpThroughPurchase, recruitmentPoolComponent, buyingTeam, troopToTopUpThroughPurchase.Size));
						}
						
						foreach (var troopToUpgrade in armyRecruitment.UpgradableTroops)
						{
								// Each upgrade is priced one level above the stack's current
								// upgrade type.
								costAggregator.Append(_adventureFacade.Troops.GetTotalUpgradeCost(troopToUpgrade.Reference.UpgradeType + 1, troopToUpgrade, recruitmentPoolComponent, buyingTeam));
						}
						
						return costAggregator;
				}
				
				public List<PotentialArmyMember> ConvertToPotentialArmyMembers(IEnumerable<ITroopState> states, ICommanderState commander)
				{
						var converted = new List<PotentialArmyMember>();
						foreach (var state in states)
						{
								converted.Add(ConvertToPotentialArmyMember(state, commander));
						}
						return converted;
				}

				/// <summary>
				/// Reads the plan for this commander and entity. Returns true when some entry of
				/// TroopToSwapIn scores a strictly higher need for this commander than at least one
				/// entry of TroopToSwapOut; empty lists give false.
				/// </summary>
				public bool HasValuableIndividualSwap(ICommanderState commander, IMapEntity mapEntity)
				{
						var data = _decisionInput.ArmyRecruitment.Get(commander, mapEntity);
						TroopNeedCalculator troopCalc = AiPool.Calculator.Take<TroopNeedCalculator>();
						foreach (var incoming in data.TroopsToSwap.TroopToSwapIn)
						{
								troopCalc.Reinitialize(commander, incoming.Reference);
								troopCalc.Calculate();
								// The same calculator instance scores both sides, so the incoming
								// score has to be copied out before the lambda reinitializes it.
								var incomingValue = (float)troopCalc.NeedScore;
								if (data.TroopsToSwap.TroopToSwapOut.Any(t => {
										 troopCalc.Reinitialize(commander, t.Reference);
										 troopCalc.Calculate();
										 return incomingValue > troopCalc.NeedScore;
								 }))
								{
										return true;
								}
						}

						return false;
				}

				/// <summary>
				/// Cheap checks run before the plan lookup: a missing entity, or nothing
				/// recruitable and nothing stored, returns false. After the plan lookup, an entity
				/// with a claim component counts only when claimed by the commander's team. An
				/// entity without one counts whenever the plan reports FoundNewArmy.
				/// </summary>
				public bool IsEntityRelevantForRecruitment(ICommanderState commander, IMapEntity entity)
				{
						if (entity == null)
						{
								UnityEngine.Debug.Log("Could not fetch entity previously selected");
								return false;
						}

						if (!entity.GetRecruitableTroops(_adventureFacade.Teams.Get(commander.TeamId)).Any()
						    && !_adventureFacade.MapEntities.GetStoredTroops(entity).Any())
						{
								return false;
						}

						if (!_decisionInput.ArmyRecruitment.Get(commander, entity).FoundNewArmy)
						{
								return false;
						}

						if (entity.TryGetComponent<IClaimableComponent>(out var claimable))
						{
								return claimable.ClaimedTeamId == commander.TeamId;
						}
						return true;
				}

				/// <summary>
				/// Requires a recruitment pool. The budget is the team's funds at the priority the
				/// decision input sets for this commander and entity. The entity qualifies if any
				/// planned purchase is at least partly affordable or stored troops can be taken for
				/// free.
				/// </summary>
				public bool IsEntityRelevantAndCanAffordRecruitment(ICommanderState commander, IMapEntity entity)
				{
						if (!entity.HasComponent<IRecruitmentPoolComponent>())
						{
								return false;
						}
						
						var budget = _decisionInput.Budget.ResourcesAvailable(AdventureFacade.Teams.Get(commander.TeamId), _decisionInput.GetRecruitmentPriority(commander, entity));
						if (CanAffordAnythingFromSuggestedPurchase(commander, entity, budget) || CanGetTroopsForFree(commander, entity))
						{
								return true;
						}

						return false;
				}

				public bool CanAffordAnythingFromSuggestedPurchase(ICommanderState commander, IMapEntity entity, ITeamResourcesState budget)
				{
						if (!entity.TryGetComponent<IRecruitmentPoolComponent>(out var pool))
						{
								return false;
						}

						// This key has the commander-from-entity shape Create accepts, so the
						// lookup shares the cached plan.
						var armyData = Get((commander.Id, TroopParentType.Commander, entity.Id, TroopParentType.MapEntity));
						var buyingTeam = _adventureFacade.Teams.Get(commander.TeamId);
						var affordable = false;
						// Returns true on the first planned new stack, or failing that the first
						// top-up, of which one unit fits the budget. Example: 50 per unit with 40
						// available gives 0 and does not count.
						foreach (var troopToBuy in armyData.TroopsToBuy)
						{
								if (AffordableAmountForPurchase(troopToBuy, budget, pool, buyingTeam) > 0)
								{
										affordable = true;
										break;
								}
						}
						
						if (!affordable)
						{
								foreach (var troopToTopUp in armyData.TroopsToTopUpThroughPurchase)
								{
										if (AffordableAmountForPurchase(troopToTopUp, budget, pool, buyingTeam) > 0)
										{
												affordable = true;
												break;
										}
								}
						}

						return affordable;

				}

				/// <summary>
				/// Two routes count as free. With at least one empty slot, any stored troop will
				/// do. With every slot full, a stored stack must match the reference of a commander
				/// stack that still has room. Example: 6 slots and 6 stacks skip the first test and
				/// search for a stack below its cap.
				/// </summary>
				public bool CanGetTroopsForFree(ICommanderState commander, IMapEntity mapEntity)
				{
						var currentTroops = _adventureFacade.Troops.GetForCommander(commander.Id);
						var storedTroops = _adventureFacade.MapEntities.GetStoredTroops(mapEntity);
						if (commander.GetNumTroopSlots() - currentTroops.Count() > 0)
						{
								return storedTroops.Any();
						}

						foreach (var commanderTroop in currentTroops)
						{
								if (commanderTroop.HasRoomLeft())
								{
										foreach (var mapEntityTroop in storedTroops)
										{
												if (commanderTroop.Reference.Equals(mapEntityTroop.Reference))
												{
														return true;
												}
										}
								}
						}

						return false;
				}
				
				
				/// <summary>
				/// Candidate pool when the source is another commander: the receiver's stacks
				/// first, then the giver's, all as existing troop states.
				/// </summary>
				private IEnumerable<PotentialArmyMember> AggregateAllPotentialTroops(ICommanderState receivingCommander, ICommanderState takeFromCommander)
				{
						var toFullCapacityCommanderTroops = _adventureFacade.Troops.GetForCommander(receivingCommander.Id);
						var takeFromCommanderTroops = _adventureFacade.Troops.GetForCommander(takeFromCommander.Id);
						var allPotentialTroops = toFullCapacityCommanderTroops.ToList();
						allPotentialTroops.AddRange(takeFromCommanderTroops);

						return ConvertToPotentialArmyMembers(allPotentialTroops, receivingCommander);
				}
				
				/// <summary>
				/// Candidate pool when the source is a map entity, in this order: the receiver's
				/// stacks; one reference-only member per non-empty pool entry, capped at the
				/// receiver's max stack size; then each stored troop. The pool is read from the
				/// facade's instance for the entity's id, while stored ids come from the passed
				/// entity; with no storage component, none are added.
				/// </summary>
				private IEnumerable<PotentialArmyMember> AggregateAllPotentialTroops(ICommanderState receivingCommander, IMapEntity givingEntity)
				{
						var toFullCapacityCommanderTroops = _adventureFacade.Troops.GetForCommander(receivingCommander.Id);
						var allPotentialTroops = ConvertToPotentialArmyMembers(toFullCapacityCommanderTroops, receivingCommander);
						
						var givingEntityStateInstance = _adventureFacade.MapEntities.Get(givingEntity.Id);
						if (givingEntityStateInstance.TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPoolComponent))
						{
								foreach (var reference in recruitmentPoolComponent.AllEntries)
								{
										if (reference.Size == 0)
										{
												continue;
										}
										allPotentialTroops.Add(ConvertToPotentialArmyMember(reference, receivingCommander));
								}
						}
						
						var storage = Enumerable.Empty<int>();
						if (givingEntity.TryGetComponent<ITroopStorageComponent>(out var storageComponent))
						{
								storage = storageComponent.StoredTroopIds;
						}
						foreach (var troopId in storage)
						{
								allPotentialTroops.Add(ConvertToPotentialArmyMember(AdventureFacade.Troops.Get(troopId), receivingCommander));
						}
						
						return allPotentialTroops;
				}

				/// <summary>
				/// Orders the chosen army by each member's need for the receiver, highest first.
				/// The ordering is deferred, so the pooled calculator is reinitialized on every
				/// enumeration.
				/// </summary>
				private IEnumerable<PotentialArmyMember> FindMostValuableArmyComposition(ICommanderState receivingCommander, ICommanderState givingCommander)
				{
						var troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();
						return FindMostValuableArmyComposition(receivingCommander, AggregateAllPotentialTroops(receivingCommander, givingCommander))
								.OrderByDescending(t =>
								{
										troopNeedCalculator.Reinitialize(receivingCommander, t.Reference);
										troopNeedCalculator.Calculate();
										return troopNeedCalculator.NeedScore;
								});
				}

				/// <summary>
				/// Same deferred need ordering as the commander overload, over the map-entity
				/// candidate pool.
				/// </summary>
				private IEnumerable<PotentialArmyMember> FindMostValuableArmyComposition(ICommanderState receivingCommander, IMapEntity givingMapEntity)
				{
						var troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();
						return FindMostValuableArmyComposition(receivingCommander, AggregateAllPotentialTroops(receivingCommander, givingMapEntity))
								.OrderByDescending(t =>
								{
										troopNeedCalculator.Reinitialize(receivingCommander, t.Reference);
										troopNeedCalculator.Calculate();
										return troopNeedCalculator.NeedScore;
								});
				}

				/// <summary>
				/// When there are strictly fewer candidates than slots, everything fits and is
				/// returned unfiltered. Example: 7 slots with 5 candidates return all 5, while 7
				/// with 7 go through a single-window search. Otherwise the candidates are filtered
				/// and ranked once, searched, replaced by the current stacks if the search returns
				/// nothing, and then owned stacks are preferred over equal ones.
				/// </summary>
				private IEnumerable<PotentialArmyMember> FindMostValuableArmyComposition(ICommanderState receivingCommander, IEnumerable<PotentialArmyMember> allTroops)
				{
						if (receivingCommander.GetNumTroopSlots() > allTroops.Count())
						{
								return allTroops;
						}

						var cache = FilterAndSortPotentialArmyData(receivingCommander, allTroops).ToList();
						var armyComposition = SearchForArmy(receivingCommander, cache);

						if (!armyComposition.Any())
						{
								return ConvertToPotentialArmyMembers(_adventureFacade.Troops.GetForCommander(receivingCommander.Id), receivingCommander);
						}
						
						RearrangeToPreferAlreadyOwned(receivingCommander, armyComposition, cache);

						return armyComposition;
				}

				/// <summary>
				/// Starts with the receiver's current army as the score to beat. It then scores
				/// each contiguous run of availableTroopSlots candidates in the need-sorted list,
				/// replacing the best only on a strictly higher army need. Example: 7 candidates
				/// and 5 slots give a window size of 2, so runs 0-4, 1-5 and 2-6 are scored.
				/// </summary>
				private List<PotentialArmyMember> SearchForArmy(ICommanderState receivingCommander, List<PotentialArmyMember> allTroopsSorted)
				{
						// Implementation of a dynamic sliding window approach
						var bestSelection = ConvertToPotentialArmyMembers(_adventureFacade.Troops.GetForCommander(receivingCommander.Id), receivingCommander);
						var armyNeedCalc = _aiPool.Calculator.Take<ArmyNeedCalculator>();
						armyNeedCalc.Reinitialize(receivingCommander, bestSelection);
						armyNeedCalc.Calculate();
						var highestValue = (float)armyNeedCalc.NeedScore;

						// Scripted recruitment can require the receiver's current troops to stay,
						// which switches the search to pinning them.
						var keepGivenTroops = _decisionInput.ScriptedRecruitment.ShouldKeepGivenTroops(receivingCommander);
						var availableTroopSlots = receivingCommander.GetNumTroopSlots();
						// A negative value means the loop below never runs, leaving only the fill
						// step to add to the current army.
						var sizeWindow = allTroopsSorted.Count - availableTroopSlots; // This variable dictates the size of the sliding window
						
						List<PotentialArmyMember> nonSlidingWindow = null;
						List<PotentialArmyMember> slidingWindow = null;

						if (keepGivenTroops)
						{
								// Create 2 lists, one with all the already recruited potentials, the other with the remaining potentials
								nonSlidingWindow = allTroopsSorted.Where(t => t.IsRecruitedBy(receivingCommander.Id)).ToList();
								slidingWindow = allTroopsSorted.Where(t => !t.IsRecruitedBy(receivingCommander.Id)).ToList();
								
								// Remove the already anchored troops from the available slots and recalculate the sliding window size
								availableTroopSlots -= nonSlidingWindow.Count;
								// Example: 7 candidates of which 2 are owned, with 5 slots, leaves
								// 3 slots and 5 sliding candidates. The window size is 2, and each
								// selection is the 2 owned plus 3 from the window.
								sizeWindow = slidingWindow.Count - availableTroopSlots;
						}

						// Slide the window across the sorted list and find the most valuable army. 1st left. 2nd left. 3rd left...
						// Once the right edge of the sliding window reaches the end of the sorted list it means all potentials are processed and it's time to stop
						for (var i = 0; i <= sizeWindow; i++)
						{
								List<PotentialArmyMember> selection = null;
								if (keepGivenTroops)
								{
										// In this case, the selection is a combination of the already recruited potentials and the sliding window
										selection = new List<PotentialArmyMember>(nonSlidingWindow);
										// GetRange returns a copy, so later additions to a winning
										// selection never alter the sorted list.
										selection.AddRange(slidingWindow.GetRange(i, availableTroopSlots));
								}
								else
								{
										// We can disregard what is already recruited and just use the sliding window
										selection = allTroopsSorted.GetRange(i, availableTroopSlots);
								}

								// The army calculator is reused for every window; only its
								// NeedScore is read before the next Reinitialize, and the winning
								// list itself is kept.
								armyNeedCalc.Reinitialize(receivingCommander, selection);
								armyNeedCalc.Calculate();
								if (armyNeedCalc.NeedScore > highestValue)
								{
										bestSelection = selection;
										highestValue = (float)armyNeedCalc.NeedScore;
								}
						}
						// If the selection still has free slots, fill them with the highest valued troops not yet selected
						if (bestSelection.Count < availableTroopSlots && bestSelection.Count < allTroopsSorted.Count)
						{
								// Walks candidates best first and appends each one that Contains
								// does not find in the selection, stopping at the slot count or
								// once every candidate is used. Example: 5 slots and a best
								// selection of 3 allow at most 2 appended.
								foreach (var potentialArmyMember in allTroopsSorted)
								{
										if (bestSelection.Count == availableTroopSlots)
										{
												break;
										}
										if (bestSelection.Count >= allTroopsSorted.Count)
										{
												break;
										}
										if (!bestSelection.Contains(potentialArmyMember))
										{
												bestSelection.Add(potentialArmyMember);
										}
								}
						}

						return bestSelection;
				}
				
				/// <summary>
				/// Pairs each chosen member the receiver does not own with an owned member of equal
				/// reference that is neither chosen nor already paired. Each pair is applied
				/// afterwards, because the list cannot change while being enumerated: the unowned
				/// member is removed and the owned one appended. The appending breaks need order,
				/// which the caller's deferred OrderByDescending restores.
				/// </summary>
				private void RearrangeToPreferAlreadyOwned(ICommanderState receivingCommander, List<PotentialArmyMember> rearrange, List<PotentialArmyMember> completeSet)
				{
						var entriesToSwap = new Dictionary<PotentialArmyMember, PotentialArmyMember>();
						foreach (var potential in rearrange)
						{
								if (!potential.IsRecruitedBy(receivingCommander.Id))
								{// This might be a troop stack that the receiving commander already owns but was not recruited in the first place since it is equal
										PotentialArmyMember match = null;
										foreach (var complete in completeSet)
										{
												if (complete.Reference.Equals(potential.Reference) &&
												    complete.IsRecruitedBy(receivingCommander.Id) &&
												    !rearrange.Contains(complete) && 
												    !entriesToSwap.ContainsValue(complete))
												{
														match = complete;
														break;
												}
										}
										
										if (match != null)
										{
												entriesToSwap.Add(potential, match);
										}
								}
						}

						foreach (var entry in entriesToSwap)
						{
								rearrange.Remove(entry.Key);
								rearrange.Add(entry.Value);
						}
				}

				private IOrderedEnumerable<PotentialArmyMember> FilterAndSortPotentialArmyData(ICommanderState receivingCommander, IEnumerable<PotentialArmyMember> army)
				{
						var troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();
						// Keeps three kinds of candidate: those recruited by nobody, the
						// receiver's own stacks, and other parents' stacks that fit the receiver's
						// cap unchanged. The survivors are ranked by the receiver's need, highest
						// first, and the caller materializes this once with ToList so the window
						// search sees a fixed order.
						var sorted = army.Where(t => (!t.IsRecruitedByAnyone) || t.IsRecruitedBy(receivingCommander.Id) || CanBeSwappedInUnchanged(receivingCommander, t))
						                 .OrderByDescending(t =>
						                 {
								                 troopNeedCalculator.Reinitialize(receivingCommander, t.Reference);
								                 troopNeedCalculator.Calculate();
								                 return troopNeedCalculator.NeedScore;
						                 });

						return sorted;
				}

				/// <summary>
				/// Every army member recruited by nobody becomes a purchase at the member's
				/// reference size; for pool entries that size is already capped to the receiver.
				/// </summary>
				private IEnumerable<TroopReference> FilterTroopsToBuy(ICommanderState commander, IEnumerable<PotentialArmyMember> potentialArmy)
				{
						var toBuy = new List<TroopReference>();
						foreach (var troop in potentialArmy)
						{
								if (troop.IsRecruitedByAnyone)
								{
										continue;
								}
								toBuy.Add(troop.Reference);
						}

						return toBuy;
				}
				
				/// <summary>
				/// Fills the receiver's empty slots with other parents' stacks that fit unchanged,
				/// in army order, until the free slots run out. Example: 7 slots and 5 stacks allow
				/// at most 2 moves.
				/// </summary>
				private IEnumerable<ITroopState> FilterTroopsToMoveToEmptySlot(ICommanderState commander, IEnumerable<PotentialArmyMember> potentialArmy)
				{
						var toMove = new List<ITroopState>();

						var availableSlots = commander.GetNumTroopSlots() - _adventureFacade.Troops.GetForCommander(commander.Id).Count();
						foreach (var fullCapacityCommanderTroop in potentialArmy)
						{
								if (availableSlots == 0)
								{
										break;
								}
								if (CanBeSwappedInUnchanged(commander, fullCapacityCommanderTroop))
								{
										toMove.Add(fullCapacityCommanderTroop.State);
										availableSlots--;
								}
						}

						return toMove;
				}

				/// <summary>
				/// Builds the swap record in stages. First, each receiver stack whose id is missing
				/// among the receiver-owned members of the chosen army goes to troopsToSwapIn.
				/// Next, stacks from other parents that fit unchanged and are not already moving to
				/// an empty slot go to troopsToSwapOut, until that list matches the first in count.
				/// </summary>
				private TroopSwapData FilterTroopsToSwap(ICommanderState receivingCommander, IEnumerable<PotentialArmyMember> potentialArmy, IEnumerable<TroopReference> troopsToBuy = null, IEnumerable<ITroopState> troopsToMoveToEmptySlot = null)
				{
						troopsToBuy ??= Enumerable.Empty<TroopReference>();
						troopsToMoveToEmptySlot ??= Enumerable.Empty<ITroopState>();
						
						var ownedTroops = _adventureFacade.Troops.GetForCommander(receivingCommander.Id);
						var troopsToSwapIn = new List<ITroopState>();
						foreach (var current in ownedTroops)
						{
								var stayingInTheSameSlot = false;
								foreach (var potential in potentialArmy)
								{
										if (potential.IsRecruitedBy(receivingCommander.Id) && potential.State.Id == current.Id)
										{
												stayingInTheSameSlot = true;
												break;
										}
								}
								
								if (!stayingInTheSameSlot)
								{
										troopsToSwapIn.Add(current);
								}
						}

						var troopsToSwapOut = new List<ITroopState>();
						foreach (var troop in potentialArmy)
						{
								if (troopsToSwapOut.Count() == troopsToSwapIn.Count())
								{
										break;
								}
								if (CanBeSwappedInUnchanged(receivingCommander, troop) && !troopsToMoveToEmptySlot.Any(m => m.Id == troop.State.Id))
								{
										troopsToSwapOut.Add(troop.State);
								}
						}
						
						// With nothing from other parents to bring across, only the leftover
						// receiver stacks are passed, as the third argument.
						if (!troopsToSwapOut.Any())
						{
								return new TroopSwapData(Enumerable.Empty<ITroopState>(), Enumerable.Empty<ITroopState>(), troopsToSwapIn);
						}
						// With no receiver stack leaving, no swap is recorded at all.
						if (!troopsToSwapIn.Any())
						{
								return new TroopSwapData(Enumerable.Empty<ITroopState>(), Enumerable.Empty<ITroopState>(), Enumerable.Empty<ITroopState>());
						}
						
						var dismissedTroops = new List<ITroopState>();
						if (troopsToSwapIn.Any())
						{
								// Takes as many of the leftover receiver stacks as there are
								// incoming ones, from the front, moves them to dismissedTroops and
								// removes them from troopsToSwapIn. Example: 3 leaving and 2
								// incoming dismiss the first 2 and leave 1.
								var dismissIndexStart = troopsToSwapOut.Count();
								foreach (var potentialDismissTroop in troopsToSwapIn)
								{
										if (dismissIndexStart == 0)
										{
												break;
										}
										dismissedTroops.Add(potentialDismissTroop);
										dismissIndexStart--;
								}
						}

						foreach (var dismissed in dismissedTroops)
						{
								troopsToSwapIn.Remove(dismissed);
						}

						// When purchases are planned, leftover receiver stacks are dropped from
						// the front until there are no more than purchases. Example: 3 left and 1
						// purchase keep only the last.
						if (troopsToBuy.Any())
						{
								while (troopsToSwapIn.Count() > troopsToBuy.Count())
								{
										troopsToSwapIn.RemoveAt(0);
								}
						}

						return new TroopSwapData(troopsToSwapOut, dismissedTroops, troopsToSwapIn);
				}

				/// <summary>
				/// True for a stack owned by a parent other than the receiver whose current size
				/// does not exceed the receiver's max for that troop type, so it can move without
				/// being split.
				/// </summary>
				private bool CanBeSwappedInUnchanged(ICommanderState receivingCommander, PotentialArmyMember troop)
				{
						return troop.IsRecruitedByAnyone && 
						       !troop.IsRecruitedBy(receivingCommander.Id) &&
						       !(troop.State.Stats.Size > _adventureFacade.GetMaxTroopSize(troop.Reference, TroopParentType.Commander, receivingCommander.Id));
				}

				/// <summary>
				/// Spreads units from the giver's stacks into chosen army members of the same
				/// reference that are recruited and below the receiver's cap. A source stack
				/// already moving whole, by swap or empty-slot move, is skipped.
				/// alreadyTransferedCache tracks units promised per source id, so no source gives
				/// more than its size. Example: a source of 10 and matching members with room 4 and
				/// 8 yield transfers of 4 and 6.
				/// </summary>
				private IEnumerable<TroopTransferData> FilterTroopsToTopUpThroughTransfer(ICommanderState commander, int givingParentId, TroopParentType givingParentType, IEnumerable<PotentialArmyMember> potentialArmy, IEnumerable<ITroopState>  troopsToMove = null, TroopSwapData troopsToSwap = null)
				{
						IEnumerable<ITroopState> transferableTroops = givingParentType switch
						{
								TroopParentType.Commander => _adventureFacade.Troops.GetForCommander(givingParentId),
								TroopParentType.MapEntity => _adventureFacade.MapEntities.GetStoredTroops(givingParentId),
								_                         => throw new ArgumentOutOfRangeException(nameof(givingParentType), givingParentType, null)
						};
						
						if (!transferableTroops.Any())
						{
								return Enumerable.Empty<TroopTransferData>();
						}
						
						var transferData = new List<TroopTransferData>();
						var alreadyTransferedCache = new Dictionary<int, int>();
						foreach (var transferableTroop in transferableTroops)
						{
								foreach (var potential in potentialArmy)
								{
										if (potential.Reference.Equals(transferableTroop.Reference) && 
										    potential.IsRecruitedByAnyone)
										{
												var maxReceivingSize = _adventureFacade.GetMaxTroopSize(potential.Reference, TroopParentType.Commander, commander.Id);
												if (potential.Reference.Size < maxReceivingSize)
												{
														if (troopsToSwap != null &&
														    troopsToSwap.TroopToSwapIn.Any(t => t.Id == transferableTroop.Id))
														{
																continue;
														}

														if (troopsToMove != null &&
														    troopsToMove.Any(t => t.Id == transferableTroop.Id))
														{
																continue;
														}
														
														if (alreadyTransferedCache.TryGetValue(transferableTroop.Id, out var alreadyTransferred) && alreadyTransferred >= transferableTroop.Reference.Size)
														{
																continue;
														}

														// When the id is not cached, TryGetValue leaves
														// alreadyTransferred at 0, so the whole source size
														// is available.
														var transferableTroopsLeft = transferableTroop.Reference.Size - alreadyTransferred;
														var spaceLeft = maxReceivingSize - potential.Reference.Size;
														var toTransfer = Mathf.Min(transferableTroopsLeft, spaceLeft);
														if (!alreadyTransferedCache.TryAdd(transferableTroop.Id, toTransfer))
														{
																alreadyTransferedCache[transferableTroop.Id] += toTransfer;
														}
														transferData.Add(new TroopTransferData(potential.State, transferableTroop, toTransfer));
												}
										}
								}
						}

						return transferData;
				}
				
				/// <summary>
				/// Commander sources sell nothing, so only a map entity's pool counts. For each
				/// non-empty entry the method sums, over members the receiver owns with an equal
				/// reference, the smaller of what the pool still holds and that stack's room, and
				/// emits one reference for the total. Cost is not considered. Example: pool 12 with
				/// rooms 5 and 10 gives 5 + 7 = 12.
				/// </summary>
				private IEnumerable<TroopReference> FilterTroopsToTopUpThroughPurchase(ICommanderState commander, int givingParentId, TroopParentType givingParentType, IEnumerable<PotentialArmyMember> potentialArmy)
				{
						IEnumerable<TroopReference> purchasableTroops =  Enumerable.Empty<TroopReference>();
						switch (givingParentType)
						{
								case TroopParentType.Commander: return Enumerable.Empty<TroopReference>();
								case TroopParentType.MapEntity:
										var mapEntityState = _adventureFacade.MapEntities.Get(givingParentId);
										purchasableTroops = mapEntityState.GetComponent<IRecruitmentPoolComponent>().AllEntries;
										break;
						}

						var references = new List<TroopReference>();
						foreach (var reference in purchasableTroops)
						{
								if (reference.Size == 0)
								{
										continue;
								}

								var totalRelevantAmount = 0;
								foreach (var potential in potentialArmy)
								{
										if (potential.IsRecruitedBy(commander.Id) && reference.Equals(potential.Reference))
										{
												if (reference.Size > 0)
												{
														var amountLeftToBuy = reference.Size - totalRelevantAmount;
														var availableSpaceInTroopState = potential.State.AmountOfRoomLeft();
														totalRelevantAmount += Mathf.Min(amountLeftToBuy, availableSpaceInTroopState);
												}
										}
								}
								
								if (totalRelevantAmount > 0)
								{
										references.Add(new TroopReference(reference.FactionIndex, reference.UnitIndex, totalRelevantAmount, reference.UpgradeType));
								}
						}
						
						return references;
				}
				
				/// <summary>
				/// Upgrades are planned only when buying from a map entity, and only for army
				/// members that carry a troop state; members without one are skipped.
				/// </summary>
				private IEnumerable<ITroopState> FilterTroopsToUpgrade(int givingParentId, TroopParentType givingParentType, IEnumerable<PotentialArmyMember> potentialArmy)
				{
						if (givingParentType != TroopParentType.MapEntity)
						{
								return Enumerable.Empty<ITroopState>();
						}

						var states = new List<ITroopState>();
						foreach (var potential in potentialArmy)
						{
								if (potential.State != null)
								{
										states.Add(potential.State);
								}
						}
						return GetUpgradable(givingParentId, states);
						
						// IMPORTANT WARNING: 
						// If this method is going to be used for commanders and the receiving part is supposed to do the upgrade on their troops it needs to check the parent type and upgrade the troop state correctly
						// Since only the team id is enough for finding the max upgrade level when the giving parent is an entity, the same is not true for when a commander gives a troop
						// For a commander to upgrade a troop, an entity giving that commander the troop is needed for the troop state
				}

				/// <summary>
				/// An entity offers upgrades only when it has a recruitment pool, is claimed if it
				/// can be claimed, and its pool is not a rally-point pool. Each given stack that
				/// passes CanUpgradeAsOneStack is then listed.
				/// </summary>
				private IEnumerable<ITroopState> GetUpgradable(int purchaseFromId, IEnumerable<ITroopState> currentTroopStates)
				{
						if (!_adventureFacade.MapEntities.Get(purchaseFromId).HasComponent<IRecruitmentPoolComponent>())
						{
								return Enumerable.Empty<ITroopState>();
						}
						
						if (_adventureFacade.MapEntities.Get(purchaseFromId).TryGetComponent<IClaimableComponent>(out var claimable) && claimable.Status != MapEntityClaimState.Claimed)
						{
								return Enumerable.Empty<ITroopState>();
						}
						
						var recruitmentPoolComponent = _adventureFacade.MapEntities.Get(purchaseFromId).GetComponent<IRecruitmentPoolComponent>();
						if (recruitmentPoolComponent is IRallyPointRecruitmentPoolComponent)
						{
								return Enumerable.Empty<ITroopState>();
						}
						
						var toUpgrade = new List<ITroopState>();
						foreach (var troop in currentTroopStates)
						{
								if (CanUpgradeAsOneStack(troop, recruitmentPoolComponent))
								{
										toUpgrade.Add(troop);
								}
						}

						return toUpgrade;
				}

				/// <summary>
				/// The pool sets the highest upgrade it offers for this unit. A stack qualifies
				/// when one level up stays within that maximum and its whole size still fits the
				/// upgraded type's cap under its current parent. Example: a level-0 stack of 15
				/// with pool max 1 qualifies only if the upgraded cap is at least 15.
				/// </summary>
				private bool CanUpgradeAsOneStack(ITroopState troop, IRecruitmentPoolComponent recruitmentPool)
				{
						var maxPossibleUpgrade = recruitmentPool.GetTroopUpgradeType(troop.Reference.FactionIndex, troop.Reference.UnitIndex);
						var targetUpgrade = new TroopReference(troop.Reference) { UpgradeType = troop.Reference.UpgradeType + 1 };

						return troop.Reference.UpgradeType + 1 <= maxPossibleUpgrade && !(troop.Stats.Size > _adventureFacade.GetMaxTroopSize(targetUpgrade, troop.ParentType, troop.ParentId));
				}

				/// <summary>
				/// Requires a claimed entity when it is claimable and at least one non-empty pool
				/// entry. The team's main commander scores need, falling back to the first
				/// commander the facade lists for the team. If neither exists, the picks stay in
				/// pick order; otherwise they are re-sorted lazily by that commander's need.
				/// </summary>
				private IEnumerable<TroopReference> GetBestAffordableTroops(int parentId, TroopParentType parentType, int purchaseFromId, IEnumerable<ITroopState> ownedTroopStates, ITeamResourcesState currentWallet)
				{
						if (_adventureFacade.MapEntities.Get(purchaseFromId).TryGetComponent<IClaimableComponent>(out var claimable) && claimable.Status != MapEntityClaimState.Claimed)
						{
								return Enumerable.Empty<TroopReference>();
						}
						
						if (!_adventureFacade.MapEntities.Get(purchaseFromId).TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool))
						{
								return Enumerable.Empty<TroopReference>();
						}

						var teamId = GetTeamId(parentId, parentType);

						var allEntries = recruitmentPool.AllEntries;
		
						if (!allEntries.Any(t => t.Size > 0))
						{
								return Enumerable.Empty<TroopReference>();
						}
						
						var troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();

						var receivingCommander = _decisionInput.GetMainCommander(_adventureFacade.Teams.Get(teamId));
						if (receivingCommander == null)
						{
								receivingCommander = _adventureFacade.Commanders.GetForTeam(teamId, true, false).FirstOrDefault();
						}
						// Runs eagerly, withdrawing from currentWallet as it picks, before any
						// sorting below.
						var purchasableTroops = TryPurchaseMostWorthTroops(parentId, parentType, ownedTroopStates, allEntries, currentWallet, recruitmentPool);
						if (receivingCommander != null)
						{
								return purchasableTroops.OrderByDescending(t =>
								{
										troopNeedCalculator.Reinitialize(receivingCommander, t);
										troopNeedCalculator.Calculate();
										return troopNeedCalculator.NeedScore;
								});
						}
						return purchasableTroops;
				}

				/// <summary>
				/// A greedy buyer. While slots remain and some entry yields a positive affordable
				/// amount, it takes the highest-valued entry, withdraws its cost and re-ranks
				/// against the reduced wallet. Example: 2 free slots mean at most two picks however
				/// much is affordable.
				/// </summary>
				private IEnumerable<TroopReference> TryPurchaseMostWorthTroops(int parentId, TroopParentType parentType, IEnumerable<ITroopState> ownedTroopStates, IEnumerable<TroopReference> purchasableTroops, ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool)
				{
						var freeSlots = GetNumAvailableSlots(parentId, parentType) - ownedTroopStates.Count();
						if (freeSlots <= 0)
						{
								return Enumerable.Empty<TroopReference>();
						}
						
						var orderedByValue = OrderAffordableByValue(parentId, parentType, purchasableTroops, currentWallet, recruitmentPool);
						if (!orderedByValue.Any(t => t.Item1.Size > 0))
						{
								return Enumerable.Empty<TroopReference>();
						}

						var troopsToConvert = new List<TroopReference>();

						// OrderAffordableByValue is deferred, so each Any and First re-scores the
						// entries against the wallet as it stands at that moment.
						while (orderedByValue.Any(t => t.Item1.Size > 0) && freeSlots > 0)
						{
								var best = orderedByValue.First(t => t.Item1.Size > 0);
								currentWallet.WithdrawCost(best.Item4);
								troopsToConvert.Add(best.Item1);
								freeSlots--;
								
								orderedByValue = OrderAffordableByValue(parentId, parentType, purchasableTroops, currentWallet, recruitmentPool);
						}

						return troopsToConvert;
				}

				/// <summary>
				/// Tops up owned stacks one at a time. Each buys the smallest of the stack's room,
				/// what the wallet covers now and what the pool still holds, and withdraws that
				/// cost at once so the next stack sees less money. One reference is emitted per
				/// stack, so a unit type can repeat. Example: pool 10, wallet for 6, rooms 4 and 5
				/// buy 4 then 2.
				/// </summary>
				private IEnumerable<TroopReference> TopUpThroughPurchase(int purchaseFromId, ITeamState team, IEnumerable<ITroopState> ownedTroopStates, ITeamResourcesState currentWallet)
				{
						if (!_adventureFacade.MapEntities.Get(purchaseFromId).TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool))
						{
								return Enumerable.Empty<TroopReference>();
						}
						
						if (_adventureFacade.MapEntities.Get(purchaseFromId).TryGetComponent<IClaimableComponent>(out var claimable) && claimable.Status != MapEntityClaimState.Claimed)
						{
								return Enumerable.Empty<TroopReference>();
						}

						var references = new List<TroopReference>();
						foreach (var reference in recruitmentPool.AllEntries)
						{
								if (reference.Size == 0)
								{
										continue;
								}

								var totalRelevantAmount = 0;
								foreach (var ownedTroopState in ownedTroopStates)
								{
										if (reference.Equals(ownedTroopState.Reference))
										{
												// Room is the stack's max size stat minus its
												// current reference size; a full stack is skipped.
												var stackSizeLeftInTroopState = ownedTroopState.Stats.MaxTroopSize.GetValue() - ownedTroopState.Reference.Size;
												if (stackSizeLeftInTroopState == 0)
												{
														continue;
												}
												
												var costForOneUnit = _adventureFacade.Troops.GetTotalPurchaseCost(reference, recruitmentPool, team, 1);
												var affordableAmount =  currentWallet.CanAffordCostCount(costForOneUnit);
												var amountLeftToBuy = reference.Size - totalRelevantAmount;
												if (amountLeftToBuy < 0)
												{
														UnityEngine.Debug.LogError($"AI Thinks it can buy more than available of troop {reference}");
												}
												if (amountLeftToBuy == 0)
												{
														break;
												}
												var toBuy = math.min(stackSizeLeftInTroopState, math.min(affordableAmount, amountLeftToBuy));
												if (toBuy < 0)
												{
														UnityEngine.Debug.LogError($"AI Thinks it should buy a negative amount of troop {reference}");
												}
												
												if (toBuy == 0)
												{
														continue;
												}
												
												totalRelevantAmount += toBuy;
												var costForTotal = _adventureFacade.Troops.GetTotalPurchaseCost(ownedTroopState.Reference, recruitmentPool, team, toBuy);
												currentWallet.WithdrawCost(costForTotal);
												references.Add(new TroopReference(ownedTroopState.Reference, toBuy));
										}
								}
						}
						
						return references;
				}
		
				/// <summary>
				/// For a commander receiver only, spreads each non-empty stack stored on the source
				/// entity over the receiver's owned stacks of the same reference, by their
				/// remaining room. The transfers are then ordered by the destination's value for
				/// the receiver. The entity must have a pool and be claimed when claimable.
				/// Example: stored 9 with rooms 3 and 10 gives 3 and 6.
				/// </summary>
				private IEnumerable<TroopTransferData> TopUpThroughTransfer(int transferToId, TroopParentType transferToType, int transferFromId, IEnumerable<ITroopState> ownedTroops)
				{
						if (transferToType != TroopParentType.Commander)
						{
								return Enumerable.Empty<TroopTransferData>();
						}
						
						if (!_adventureFacade.MapEntities.Get(transferFromId).TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool))
						{
								return Enumerable.Empty<TroopTransferData>();
						}
						
						if (_adventureFacade.MapEntities.Get(transferFromId).TryGetComponent<IClaimableComponent>(out var claimable) && claimable.Status != MapEntityClaimState.Claimed)
						{
								return Enumerable.Empty<TroopTransferData>();
						}
						
						var transferDataList = new List<TroopTransferData>();
						var storedTroopsOnMapEntity = _adventureFacade.MapEntities.GetStoredTroops(transferFromId);
						foreach (var transferableTroop in storedTroopsOnMapEntity)
						{
								if (transferableTroop.Stats.Size == 0)
								{
										continue;
								}

								var totalRelevantAmount = 0;
								foreach (var ownedTroopState in ownedTroops)
								{
										if (ownedTroopState.Reference.Equals(transferableTroop.Reference))
										{
												var stackSizeLeftInTroopState = ownedTroopState.AmountOfRoomLeft();
												if (stackSizeLeftInTroopState <= 0)
												{
														continue;
												}

												var amountLeftToGet = transferableTroop.Stats.Size - totalRelevantAmount;
												if (amountLeftToGet < 0)
												{
														UnityEngine.Debug.LogError($"AI Thinks it can transfer more than available of troop {transferableTroop}");
												}
												if (amountLeftToGet == 0)
												{
														break;
												}
												
												var toTransfer = Mathf.Min(stackSizeLeftInTroopState, amountLeftToGet);
												if (toTransfer < 0)
												{
														UnityEngine.Debug.LogError($"AI Thinks it should transfer a negative amount of troop {transferableTroop}");
												}

												if (toTransfer == 0)
												{
														continue;
												}
												
												totalRelevantAmount += toTransfer;
												
												transferDataList.Add(new TroopTransferData(ownedTroopState, transferableTroop, toTransfer));
										}
								}
						}

						return transferDataList.OrderByDescending(v => CalculateTroopValue(transferToId, transferToType, recruitmentPool, v.DestinationTroop.Reference));
				}

				/// <summary>
				/// Reference-only member for a pool entry, capped at the commander's max stack
				/// size. Example: 30 available with a cap of 20 gives a member of 20.
				/// </summary>
				private PotentialArmyMember ConvertToPotentialArmyMember(TroopReference reference, ICommanderState commander)
				{
						PotentialArmyMember reportReference;
						var max = Mathf.Min(_adventureFacade.GetMaxTroopSize(reference, TroopParentType.Commander, commander.Id), reference.Size);
						reportReference = new PotentialArmyMember(new TroopReference(reference, max));
						return reportReference;
				}
				
				private PotentialArmyMember ConvertToPotentialArmyMember(ITroopState state, ICommanderState commander)
				{
						PotentialArmyMember reportReference;
						reportReference = new PotentialArmyMember(state);
						return reportReference;
				}
				
				private IOrderedEnumerable<(TroopReference, float, int, Cost, IUnitDefinition)> OrderAffordableByValue(int parentId,
								TroopParentType parentType,
								IEnumerable<TroopReference> purchasableTroops,
								ITeamResourcesState currentWallet,
								IRecruitmentPoolComponent recruitmentPool)
				{
						// Projects each pool entry to its affordable amount, value and cost,
						// keeping its pool index, and orders by value, highest first. Nothing runs
						// until the result is enumerated.
						return purchasableTroops.Select((reference, index) => GetAvailableAndAffordableTroopReferences(parentId, parentType, currentWallet, recruitmentPool, reference, index)).OrderByDescending(x => x.Item2);
				}

				/// <summary>
				/// Resolves the buying team from the parent, then sizes the purchase as the
				/// smallest of the parent's cap, what the wallet covers and what the pool holds.
				/// The one-unit cost is scaled to that amount and the value is computed for the
				/// resized reference. Example: pool 15, wallet for 8, cap 12 gives 8. An amount of
				/// 0 marks the entry as out of reach for the greedy loop.
				/// </summary>
				private (TroopReference reference, float value, int index, Cost costForAll, IUnitDefinition unitDefinition) GetAvailableAndAffordableTroopReferences(int parentId, TroopParentType parentType, ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool, TroopReference reference, int index)
				{
						ITeamState teamState;
						switch (parentType)
						{
								case TroopParentType.Commander:
										var commander = _adventureFacade.Commanders.Get(parentId);
										teamState = _adventureFacade.Teams.Get(commander.TeamId);
										break;
								case TroopParentType.MapEntity:
								case TroopParentType.Garrison:
										var teamId = _adventureFacade.MapEntities.GetOwningTeamId(parentId);
										teamState = _adventureFacade.Teams.Get(teamId);
										break;
								default:
										throw new ArgumentOutOfRangeException(nameof(parentType), parentType, null);
						}
						var unitDefinition = _factionLookup.GetUnit(reference);
						
						var costForOne = _adventureFacade.Troops.GetTotalPurchaseCost(reference, recruitmentPool, teamState, 1);
						var affordableAmount = currentWallet.CanAffordCostCount(costForOne);
						var availableAmount = reference.Size;
						var amount = math.min(_adventureFacade.GetMaxTroopSize(reference, parentType, parentId), math.min(affordableAmount, availableAmount));
						costForOne.Multiply(amount);
						var newReference = new TroopReference(reference, amount);
						
						var troopValue = CalculateTroopValue(parentId, parentType, recruitmentPool, newReference);
						return (newReference, troopValue, index, costForOne, unitDefinition);
				}

				/// <summary>
				/// Commander parents use need scaled by stack size. A map entity uses the main
				/// commander of its claiming team; without one, it falls back to the faction troop
				/// value times 1 plus a tenth of (upgrade value + 1), e.g. 1.1 for upgrade value 0
				/// and 1.2 for 1. Garrison parents score 0.
				/// </summary>
				private float CalculateTroopValue(int parentId, TroopParentType parentType, IRecruitmentPoolComponent recruitmentPool, TroopReference troop)
				{
						var value = 0f;
						switch (parentType)
						{
								case TroopParentType.Commander: 
										var commander = _adventureFacade.Commanders.Get(parentId);
										value = CalculateTroopNeedForCommander(commander, troop);
										break;
								case TroopParentType.MapEntity:
										var claimFaction = recruitmentPool.MapEntity.GetComponent<IClaimableComponent>().ClaimedTeamId;
										var commanderOpt = _decisionInput.GetMainCommander(_adventureFacade.Teams.Get(claimFaction));
										if (commanderOpt != null)
										{
												value = CalculateTroopNeedForCommander(commanderOpt, troop);
										}
										else
										{
												var upgradeMultiplier = 1 + (((int)troop.UpgradeType + 1) / 10f);
												value = _factionLookup.GetTroopValue(troop) * upgradeMultiplier;
										}
										break;
								case TroopParentType.Garrison:
										break;
						}
						return value;
				}

				/// <summary>
				/// Need × 100 × stack size, so larger stacks rank higher at equal need. Example:
				/// need 0.4 with 10 units gives 400.
				/// </summary>
				private float CalculateTroopNeedForCommander(ICommanderState commander, TroopReference troop)
				{
						var troopCalc = _aiPool.Calculator.Take<TroopNeedCalculator>();
						troopCalc.Reinitialize(commander, troop);
						troopCalc.Calculate();
						return (float)troopCalc.NeedScore * 100 * troop.Size;
				}

				/// <summary>
				/// Only commander and map-entity parents resolve to a team here; any other type
				/// throws.
				/// </summary>
				private int GetTeamId(int parentId, TroopParentType parentType)
				{
						int teamId;
						switch (parentType)
						{
								case TroopParentType.Commander:
										var state = _adventureFacade.Commanders.Get(parentId);
										teamId = state.TeamId;
										break;
								case TroopParentType.MapEntity:
										teamId = _adventureFacade.MapEntities.GetOwningTeamId(parentId);
										break;
								default:
										throw new ArgumentOutOfRangeException();
						}

						return teamId;
				}


				/// <summary>
				/// A commander's troop slots or a map entity's storage slots; any other parent type
				/// throws.
				/// </summary>
				private int GetNumAvailableSlots(int parentId, TroopParentType parentType)
				{
						int slots;
						switch (parentType)
						{
								case TroopParentType.Commander:
										var state = _adventureFacade.Commanders.Get(parentId);
										slots = state.GetNumTroopSlots();
										break;
								case TroopParentType.MapEntity:
										slots = _adventureFacade.MapEntities.GetTroopStorageSlots(parentId);
										break;
								default:
										throw new ArgumentOutOfRangeException();
						}

						return slots;
				}

				/// <summary>
				/// Plan built by Create. Its sequences can be deferred queries, such as
				/// SelectedArmy sorted by need, so each enumeration may recompute them.
				/// </summary>
				public class Data
				{
						public readonly IEnumerable<PotentialArmyMember> SelectedArmy;
						public readonly bool FoundNewArmy;
						public readonly IEnumerable<ITroopState> UpgradableTroops;
						public readonly IEnumerable<TroopTransferData> TroopsToTopUpThroughTransfer;
						public readonly IEnumerable<TroopReference> TroopsToTopUpThroughPurchase;
						public readonly IEnumerable<TroopReference> TroopsToBuy;
						public readonly IEnumerable<ITroopState> TroopsToMove;
						public readonly TroopSwapData TroopsToSwap;

						public Data(IEnumerable<PotentialArmyMember> selectedArmy,
								bool foundNewArmy,
								IEnumerable<ITroopState> upgradableTroops,
								IEnumerable<TroopTransferData> troopsToTopUpThroughTransfer,
								IEnumerable<TroopReference> troopsToTopUpThroughPurchase,
								IEnumerable<TroopReference> troopsToBuy,
								IEnumerable<ITroopState> troopsToMove,
								TroopSwapData troopsToSwap)
						{
								SelectedArmy = selectedArmy;
								FoundNewArmy = foundNewArmy;
								UpgradableTroops = upgradableTroops;
								TroopsToTopUpThroughTransfer = troopsToTopUpThroughTransfer;
								TroopsToTopUpThroughPurchase = troopsToTopUpThroughPurchase;
								TroopsToBuy = troopsToBuy;
								TroopsToMove = troopsToMove;
								TroopsToSwap = troopsToSwap;
						}
						
						/// <summary>
						/// Consistency checks for a commander receiver. A mismatch between
						/// FoundNewArmy and the lists only logs. Each later rule logs and returns
						/// false on the first failure: the army must not shrink, swap stacks must
						/// come from the expected parents and balance in count, and top-ups must
						/// target chosen members. Transfers must also come from the giver, and
						/// members new to the receiver must equal swap-ins plus buys plus moves.
						/// </summary>
						public bool SanityCheck(AdventureDecisionInput input, ICommanderState receivingCommander, ICommanderState givingCommander = null, IMapEntity givingEntity = null)
						{
								if (FoundNewArmy && !AnyFieldsPopulated())
								{
										UnityEngine.Debug.LogError($"Found new army but no fields are populated");
								}
								
								if (!FoundNewArmy && AnyFieldsPopulated())
								{
										UnityEngine.Debug.LogError($"Did not find new army but some fields are populated");
								}

								var troopsInCurrentArmy = input.AdventureFacade.Troops.GetForCommander(receivingCommander.Id);
								// -1 stands for no giver, so without either giver any non-empty
								// swap-in or transfer list fails its parent check.
								var givingParentId = -1;
								if (givingCommander != null)
								{
										givingParentId = givingCommander.Id;
										var troops = input.AdventureFacade.Troops.GetForCommander(givingCommander.Id);
								}
								else if (givingEntity != null)
								{
										givingParentId = givingEntity.Id;
										var transferable = input.AdventureFacade.MapEntities.GetStoredTroops(givingEntity.Id);
								}
								
								if (SelectedArmy.Count() < troopsInCurrentArmy.Count())
								{
										UnityEngine.Debug.LogError($"New army is smaller than already existing");
										return false;
								}

								if (TroopsToSwap.TroopToSwapOut.Any(t => t.ParentId != receivingCommander.Id))
								{
										UnityEngine.Debug.LogError($"Some swap out troops is from the wrong parent");
										return false;
								}
								
								if (TroopsToSwap.TroopToSwapIn.Any(t => t.ParentId != givingParentId))
								{
										UnityEngine.Debug.LogError($"Some swap in troops is from the wrong parent");
										return false;
								}

								if (TroopsToSwap.TroopToSwapIn.Count() != TroopsToSwap.TroopToSwapOut.Count())
								{
										UnityEngine.Debug.LogError($"Troops to swap count mismatch");
										return false;
								}
								
								if (TroopsToTopUpThroughPurchase.Any())
								{
										if (!TroopsToTopUpThroughPurchase.All(t => SelectedArmy.Any(s => s.Reference.Equals(t))))
										{
												UnityEngine.Debug.LogError($"Top up through purchase contains troop not part of army");
												return false;
										}
								}
								
								if (TroopsToTopUpThroughTransfer.Any())
								{
										if (TroopsToTopUpThroughTransfer.Any(t => t.FromTroop.ParentId != givingParentId))
										{
												UnityEngine.Debug.LogError($"Some troops set for top up through transfer comes from the wrong parent");
												return false;
										}
										
										if (!TroopsToTopUpThroughTransfer.All(t => SelectedArmy.Any(s => s.Reference.Equals(t.DestinationTroop.Reference))))
										{
												UnityEngine.Debug.LogError($"Top up through transfer contains troop not part of army");
												return false;
										}
								}
								
								var count = 0;
								foreach (var potential in SelectedArmy)
								{
										if (!potential.IsRecruitedBy(receivingCommander.Id))
										{
												count++;
										}
								}

								if (count != TroopsToSwap.TroopToSwapIn.Count() + TroopsToBuy.Count() + TroopsToMove.Count())
								{
										UnityEngine.Debug.LogError($"New troops does not match what will be swapped in, bought or moved");
										return false;
								}
								
								return true;
						}

						/// <summary>
						/// Tests only the action lists; SelectedArmy is left out since it is set
						/// even when nothing changes.
						/// </summary>
						private bool AnyFieldsPopulated()
						{
								return UpgradableTroops.Any() 
								       || TroopsToBuy.Any() 
								       || TroopsToTopUpThroughPurchase.Any() 
								       || TroopsToSwap.TroopToSwapIn.Any() 
								       || TroopsToSwap.TroopToSwapOut.Any() 
								       || TroopsToSwap.TroopsToDismiss.Any() 
								       || TroopsToMove.Any() 
								       || TroopsToTopUpThroughTransfer.Any();
						}
				}
		}
}
