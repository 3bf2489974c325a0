/*
 * Keeps each AI team's budget areas summing to the resources the team actually holds, by splitting
 * its stock among the areas. It reacts to command events. Resource income is spread over areas by
 * a split ratio, and withdrawals are taken from the matching area. A state sync sends all stock to
 * Building. A team with no living commanders has its whole stock moved to Misc until a commander
 * is revived. Every budget change goes out as an AI budget command through the command processor.
 * After changes, a sanity check compares the summed areas with the team's stock and rebuilds the
 * default split on mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiBudgetEvaluator : IInitializable, IDisposable, IKnowledgeSource
    {
        [Inject]
        ICommonAdventureFacade _adventureFacade;

        [Inject]
        ICommandProcessor _commandProcessor;

        [Inject]
        GamePhaseDecisionInput _gamePhase;

        /// <summary>
        /// Filled on first use by GetBudgetAreas; it holds every enum value, including All.
        /// </summary>
        IEnumerable<AiBudget.BudgetArea> _cachedBudgetAreas;
        /// <summary>
        /// Records which (team, area) pairs currently hold a panic split, so a revive only triggers
        /// a default rebalance when a panic split was applied.
        /// </summary>
        HashSet<(int teamId, AiBudget.BudgetArea area)> _hasPanicRedistribution = new HashSet<(int teamId, AiBudget.BudgetArea area)>();

        /// <summary>
        /// Null until Configure runs; TryGetArmyCost reads it, so income for an AI team must not
        /// arrive before Configure.
        /// </summary>
        IBlackboard Blackboard { get; set; }
        public bool IsEnabled { get; }

        /// <summary>
        /// Each subscription here has a matching unsubscribe in Dispose, and the two lists must
        /// stay paired.
        /// </summary>
        public void Initialize()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnCommand += HandleCommandExecuted;
            _adventureFacade.Commands.OnCommanderRevived += HandleCommanderRevived;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnCommand -= HandleCommandExecuted;
            _adventureFacade.Commands.OnCommanderRevived -= HandleCommanderRevived;
        }

        void HandleCommanderRevived(int commanderId)
        {
            // The revived commander's team is looked up through the commander, so the commander
            // must still be known to the facade.
            var team = _adventureFacade.Teams.Get(_adventureFacade.Commanders.Get(commanderId).TeamId);
            // The default rebalance only happens if this team was in Misc panic; otherwise only
            // the sanity check runs, and it rebalances on its own if the totals drift.
            if (TryRemovePanicDistribution(team, AiBudget.BudgetArea.Misc))
            {
                RebalanceAll(team, DefaultSplit);
            }

            if (!SanityCheck(team))
            {
                UnityEngine.Debug.LogError("Budget sanity check failed in HandleCommanderRevived");
            }
        }

        void HandleSyncAdventureStateComplete(
            SongsOfConquest.Common.Gamestate.Facade.OnSyncAdventureStateCompletePayload payload)
        {
            // After a sync every AI team's whole stock is reassigned to Building, with ratio 1 for
            // Building and 0 for every other area.
            foreach (var team in _adventureFacade.Teams.All)
            {
                if (team.IsAiPlayer())
                {
                    RebalanceAll(team,
                        (_, area, __, ___) =>
                        {
                            switch (area)
                            {
                                case AiBudget.BudgetArea.Building:
                                    return 1f;
                                case AiBudget.BudgetArea.Army:
                                    return 0f;
                                case AiBudget.BudgetArea.Misc:
                                    return 0f;
                                case AiBudget.BudgetArea.All:
                                    return 0f;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(area), area, "Missing implementation");
                            }
                        });
                }
            }
        }

        void HandleCommandExecuted(ICommandResponse response)
        {
            // Only add and withdraw resource responses name a team; any other response maps to
            // null and is ignored below.
            var team = (response switch
            {
                AddResourceCommand.Response r1 => _adventureFacade.Teams.Get(r1.TeamId),
                WithdrawResourceCommand.Response r2 => _adventureFacade.Teams.Get(r2.TeamId),
                _ => null
            });

            if (team == null)
            {
                return;
            }

            // While the team has no living commanders, every resource command rebuilds the whole
            // budget with all of it in Misc and skips normal income or purchase accounting.
            if (HasPanic(team, AiBudget.BudgetArea.Misc))
            {
                AddPanicDistribution(team, AiBudget.BudgetArea.Misc);
                RebalanceAll(team,
                    (_, area, __, ___) =>
                    {
                        switch (area)
                        {
                            case AiBudget.BudgetArea.Building:
                                return 0f;
                            case AiBudget.BudgetArea.Army:
                                return 0f;
                            case AiBudget.BudgetArea.Misc:
                                return 1f;
                            case AiBudget.BudgetArea.All:
                                return 0f;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(area), area, "Missing implementation");
                        }
                    });
                return;
            }

            switch (response)
            {
                case AddResourceCommand.Response r:
                    RegisterIncome(team, r.ResourceType, r.Amount);
                    break;
                case WithdrawResourceCommand.Response r:
                    RegisterPurchase(team, r.Expense, r.ResourceType, r.Amount);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the team's whole budget so that toArea is funded toward costToCover first, with
        /// the rest split by DefaultSplit.
        /// </summary>
        public void Redistribute(ITeamState team,
            AiBudget.BudgetArea toArea, // Cases where something needs to be split into required adventure tasks. 
            Cost costToCover)
        {
            if (!team.IsAiPlayer())
            {
                return;
            }

            RebalanceAll(team,
                    (t, area, resourceType, amountToDistribute) =>
                    {
                        // An empty stock of this resource gives every area ratio 0, so no area is
                        // chosen and nothing is added.
                        if (amountToDistribute == 0)
                        {
                            return 0f;
                        }

                        var fieldCost = costToCover.GetAmount(resourceType);
                        if (fieldCost <= 0)
                        {
                            // Resources the cost does not need keep the default split.
                            return DefaultSplit(t, area, resourceType, amountToDistribute);
                        }
                        else
                        {
                            float takenRatio = 0f;

                            // init is the share of the stock the cost needs, capped at 1. Example:
                            // 100 gold against a cost of 30 gives 0.3.
                            var init = Mathf.Clamp01((float)fieldCost / amountToDistribute);
                            if (area == toArea)
                            {
                                takenRatio = init;
                           }

                            // Every area keeps its default share of what the cost does not take.
                            // In Early phase with toArea Army, the 100 gold gives Army 0.3 +
                            // 0.7*0.1 = 0.37, Building 0.7*0.8 = 0.56 and Misc 0.07, which sum to
                            // 1.
                            var availableRatio = CalculateRatio(init, DefaultSplit(t, area, resourceType, amountToDistribute));
                            return Mathf.Clamp01(takenRatio + availableRatio);
                        }
                    });
        }

        /// <summary>
        /// Scales a default ratio by the part left after takenRatio; a takenRatio of 1 leaves 0 for
        /// every area.
        /// </summary>
        float CalculateRatio(float takenRatio, float originalRatio)
        {
            return (1f - takenRatio) * originalRatio;
        }

        void RegisterIncome(ITeamState team, ResourceType resource, int amount)
        {
            // Only Army has an expected cost; it comes from recruit-army blackboard entries
            // belonging to this team.
            if (TryGetExpectedCost(team, resource, AiBudget.BudgetArea.Army, out var required))
            {
                RegisterIncome(team, resource, amount, (t, area, r, amountToDistribute) =>
                {
                    var fieldRequired = required.GetAmount(r);
                    var budget = team.Ai.Budget.Get(AiBudget.BudgetArea.Army);
                    // While the Army budget for this resource is at or below what the recruits
                    // need, all of the income goes to Army; once it exceeds that, the default
                    // split resumes.
                    if (fieldRequired > 0 && budget.GetResource(r).Amount <= fieldRequired)
                    {
                        return area == AiBudget.BudgetArea.Army ? 1f : 0f;
                    }

                    return DefaultSplit(t, area, r, amountToDistribute);
                });
            }
            else
            {
                RegisterIncome(team, resource, amount, DefaultSplit);
            }

            if (!SanityCheck(team))
            {
                UnityEngine.Debug.LogError("Budget sanity check failed in RegisterIncome");
            }
        }

        /// <summary>
        /// Spreads amount across the areas whose wanted ratio is positive. It gives the most
        /// under-funded areas priority and sends any rounding remainder to the most under-funded
        /// area.
        /// </summary>
        void RegisterIncome(ITeamState team, ResourceType resource, int amount, Func<ITeamState, AiBudget.BudgetArea, ResourceType, int, float> wantedSplitRatio)
        {
            if (!team.IsAiPlayer())
            {
                return;
            }

            int sumRegistered = 0;
            // This is a deferred LINQ query, so Count() below and each enumeration rerun the ratio
            // calculations against the budget as it is at that moment.
            var prioritizedAreas = GetAreasInOrderOfLeastFulfilled(team, resource, amount, wantedSplitRatio);
            foreach (var area in prioritizedAreas)
            {
                // When amount is smaller than the number of areas, flooring each share would give
                // 0. Instead the whole amount goes to the first area whose current share is below
                // its wanted ratio. Example: 2 gold over Building, Army and Misc goes to one area
                // in full.
                if (amount < prioritizedAreas.Count()) // make sure it does not round down to 0 each time, gets stuck in a loop
                {
                    if (!(RatioOfCurrentResources(team, resource, area) < wantedSplitRatio.Invoke(team, area, resource, amount)))
                    {
                        continue;
                    }

                    Add(team, area, resource, amount);
                    sumRegistered += amount;
                    break;
                }

                // Example: 7 gold in Early phase floors to Building 5, Army 0 and Misc 0. That
                // leaves 2 for the remainder step.
                var amountToAdd = Mathf.FloorToInt(amount * wantedSplitRatio.Invoke(team, area, resource, amount));
                Add(team, resource: resource, area: area, amount: amountToAdd);
                sumRegistered += amountToAdd;
            }

            // Flooring can leave up to about one unit per area unassigned; it all goes to
            // whichever area is then least fulfilled, so the areas still sum to the full amount.
            var remaining = amount - sumRegistered;
            if (remaining > 0)
            {
                Add(team, GetAreasInOrderOfLeastFulfilled(team, resource, remaining, wantedSplitRatio).First(), resource, remaining);
            }
        }

        void RegisterPurchase(ITeamState team, WithdrawResourceCommand.ExpenseType expense,
            ResourceType resource,
            int amount)
        {
            if (!team.IsAiPlayer())
            {
                return;
            }

            // Debug withdrawals are not tied to an area, so the budget is cleared and rebuilt from
            // the current stock instead.
            if (expense == WithdrawResourceCommand.ExpenseType.Debug)
            {
                Reset(team);
                RebalanceAll(team, DefaultSplit);
                return;
            }

            var area = expense.MapToBudgetArea();
            if (area == AiBudget.BudgetArea.All)
            {
                var sum = 0;
                // For expenses that map to All, the cost is drawn from the areas holding the most
                // of this resource first. Example: paying 50 with Building 40 and Army 20 takes 40
                // from Building, then 10 from Army.
                foreach (var entry in ((AiBudget)team.Ai.Budget).Entries.OrderByDescending(e => e.Resources.GetResource(resource).Amount))
                {
                    var amountWithdrawable = Mathf.Min(entry.Resources.GetResource(resource).Amount, amount - sum);
                    sum += amountWithdrawable;
                    Withdraw(team, entry.Area, resource, amountWithdrawable);

                    if (sum == amount)
                    {
                        break;
                    }
                }

                // If the areas together held less than the amount, the shortfall is only logged;
                // the sanity check below may then rebalance.
                if (sum != amount)
                {
                    UnityEngine.Debug.LogError($"{nameof(RegisterPurchase)} had {amount} {resource} to register, but only managed to register {sum}");
                }
            }
            else
            {
                Withdraw(team, area, resource, amount);
            }

            if (!SanityCheck(team))
            {
                UnityEngine.Debug.LogError("Budget sanity check failed in RegisterPurchase");
            }
        }

        /// <summary>
        /// Areas with a wanted ratio of 0, such as All under every split here, are dropped. The
        /// rest are sorted by how far their current share lies below the wanted ratio, largest gap
        /// first.
        /// </summary>
        IEnumerable<AiBudget.BudgetArea> GetAreasInOrderOfLeastFulfilled(ITeamState team, ResourceType resource, int amount, Func<ITeamState, AiBudget.BudgetArea, ResourceType, int, float> wantedSplitRatio)
        {
            return GetBudgetAreas()
                .Where(b => wantedSplitRatio.Invoke(team, b, resource, amount) > 0)
                .OrderByDescending(b => wantedSplitRatio.Invoke(team, b, resource, amount) -
                                        RatioOfCurrentResources(team, resource, b));
        }

        /// <summary>
        /// This is the area's share of the team's total of this resource. When the team holds none,
        /// the float division gives NaN or infinity instead of throwing.
        /// </summary>
        float RatioOfCurrentResources(ITeamState team, ResourceType resource, AiBudget.BudgetArea area)
        {
            return (float)team.Ai.Budget.Get(area).GetResource(resource).Amount /
                        team.Resources.GetResource(resource).Amount;
        }

        /// <summary>
        /// Clears every area, then re-registers the team's full stock of each resource through the
        /// given split. The areas therefore end up holding exactly what the team owns.
        /// </summary>
        void RebalanceAll(ITeamState team, Func<ITeamState, AiBudget.BudgetArea, ResourceType, int, float> split)
        {
            if (team == null || !team.IsAiPlayer())
            {
                return;
            }

            Reset(team);
            foreach (var resources in team.Resources.GetAllResources())
            {
                RegisterIncome(team, resources.Type, resources.Amount, split);
            }

            if (!SanityCheck(team, rebalanceOnFailure: false)) // Faulty sanity will cause infinite loop here
            {
                UnityEngine.Debug.LogError("Budget sanity check failed in RebalanceAll");
            }
        }

        /// <summary>
        /// Only Army is supported; any other area throws.
        /// </summary>
        bool TryGetExpectedCost(ITeamState team,
            ResourceType resource,
            AiBudget.BudgetArea area,
            out Cost expected)
        {
            return area switch
            {
                AiBudget.BudgetArea.Army => TryGetArmyCost(team, resource, out expected),
                _ => throw new ArgumentOutOfRangeException(nameof(area), area,
                    "Missing implementation for given area")
            };
        }

        bool TryGetArmyCost(ITeamState team, ResourceType resource, out Cost expected)
        {
            // Collects the costs of budget entries linked to recruit-army blackboard objects whose
            // commander belongs to this team. Objects without a budget entry contribute nothing.
            var armyRecruits = Blackboard.GetObjects<CommanderRecruitArmyBlackboardObject>()
                .Where(bo => _adventureFacade.Commanders.Get(bo.CommanderId)?.TeamId == team.Id)
                .SelectMany(r => team.Ai.Budget.Entries.Where(e => r.HasBudgetEntry && e.Id == r.BudgetEntryId).Select(e => e.Cost));

            var any = false;
            foreach (var cost in armyRecruits)
            {
                if (cost.GetAmount(resource) > 0)
                {
                    any = true;
                    break;
                }
            }

            // The query is enumerated twice: first to see if any cost needs this resource, then to
            // sum all the costs.
            if (!any)
            {
                expected = null;
                return false;
            }

            // expected sums every matched cost, including costs that do not need the resource
            // being registered.
            expected = new Cost();
            foreach (var cost in armyRecruits)
            {
                expected.Append(cost);
            }

            return true;
        }

        /// <summary>
        /// Only Misc can be in panic, and only when the team has no living commanders.
        /// </summary>
        bool HasPanic(ITeamState team, AiBudget.BudgetArea area)
        {
            if (area == AiBudget.BudgetArea.Misc)
            {
                return HasNoLivingCommanders(team);
            }

            return false;
        }

        bool HasNoLivingCommanders(ITeamState team)
        {
            return _adventureFacade.Commanders.GetForTeam(team.Id, false, false).Length == 0;
        }

        /// <summary>
        /// Returns true only if a panic mark existed and was removed, which tells the caller a
        /// rebalance is needed.
        /// </summary>
        bool TryRemovePanicDistribution(ITeamState team, AiBudget.BudgetArea area)
        {
            if (_hasPanicRedistribution.Contains((team.Id, area)))
            {
                _hasPanicRedistribution.Remove((team.Id, area));
                return true;
            }

            return false;
        }

        void AddPanicDistribution(ITeamState team, AiBudget.BudgetArea area)
        {
            if (_hasPanicRedistribution.Contains((team.Id, area)))
            {
                return;
            }

            _hasPanicRedistribution.Add((team.Id, area));
        }

        /// <summary>
        /// Budgets are changed only by sending commands; this class never writes them directly.
        /// </summary>
        void Add(ITeamState team,
            AiBudget.BudgetArea area,
            ResourceType resource,
            int amount)
        {
            _commandProcessor.SendRequest(new AiAlterBudgetCommand.Request(team.Id, area,
                AiAlterBudgetCommand.AlterType.Add, resource, amount));
        }

        void Withdraw(ITeamState team,
            AiBudget.BudgetArea area,
            ResourceType resource,
            int amount)
        {
            _commandProcessor.SendRequest(new AiAlterBudgetCommand.Request(team.Id, area,
                AiAlterBudgetCommand.AlterType.Withdraw, resource, amount));
        }

        /// <summary>
        /// Sets every area, All included, to an empty resource state before a rebuild.
        /// </summary>
        void Reset(ITeamState team)
        {
            foreach (var area in GetBudgetAreas())
            {
                _commandProcessor.SendRequest(new AiSetBudgetCommand.Request(team.Id, area,
                    new TeamResourcesState()));
            }
        }

        IEnumerable<AiBudget.BudgetArea> GetBudgetAreas()
        {
            if (_cachedBudgetAreas != null)
            {
                return _cachedBudgetAreas;
            }

            // Enum.GetValues is called once; later calls reuse this array.
            _cachedBudgetAreas = (AiBudget.BudgetArea[])Enum.GetValues(typeof(AiBudget.BudgetArea));
            return _cachedBudgetAreas;
        }

        /// <summary>
        /// Returns the wanted share of a resource for an area. Within each branch the Building,
        /// Army and Misc shares sum to 1, and All always gets 0.
        /// </summary>
        float DefaultSplit(ITeamState team, AiBudget.BudgetArea area, ResourceType resource, int amount)
        {
            // Always try to fill exotic resource demand for stuff like skills
            if (resource.IsExotic())
            {
                return area switch
                {
                    AiBudget.BudgetArea.Building => 0.8f,
                    AiBudget.BudgetArea.Army => 0.1f,
                    AiBudget.BudgetArea.Misc => 0.1f,
                    _ => 0f
                };
            }

            // The Army share grows from Early to Late phase, taken from Building. An unknown phase
            // throws.
            switch (_gamePhase.Get(team).GamePhase)
            {
                case AiGamePhase.Early:
                    return area switch
                    {
                        AiBudget.BudgetArea.Building => 0.8f,
                        AiBudget.BudgetArea.Army => 0.1f,
                        AiBudget.BudgetArea.Misc => 0.1f,
                        AiBudget.BudgetArea.All => 0f,
                        _ => throw new ArgumentOutOfRangeException(nameof(area), area, "Missing implementation")
                    };
                case AiGamePhase.Mid:
                    return area switch
                    {
                        AiBudget.BudgetArea.Building => 0.7f,
                        AiBudget.BudgetArea.Army => 0.2f,
                        AiBudget.BudgetArea.Misc => 0.1f,
                        AiBudget.BudgetArea.All => 0f,
                        _ => throw new ArgumentOutOfRangeException(nameof(area), area, "Missing implementation")
                    };
                case AiGamePhase.Late:
                    return area switch
                    {
                        AiBudget.BudgetArea.Building => 0.5f,
                        AiBudget.BudgetArea.Army => 0.4f,
                        AiBudget.BudgetArea.Misc => 0.1f,
                        AiBudget.BudgetArea.All => 0f,
                        _ => throw new ArgumentOutOfRangeException(nameof(area), area, "Missing implementation")
                    };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Supplies the blackboard that TryGetArmyCost reads.
        /// </summary>
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }

        /// <summary>
        /// Checks that, for each resource type in some area's budget, the sum over all areas equals
        /// the team's actual amount. Types absent from every area are not compared.
        /// </summary>
        bool SanityCheck(ITeamState team, bool rebalanceOnFailure = true)
        {
            if (!team.IsAiPlayer())
            {
                return true;
            }

            var budgetAreas = GetBudgetAreas();
            var summedBudgetResources = new Dictionary<ResourceType, int>();
            var sane = true;

            foreach (var area in budgetAreas)
            {
                var budget = team.Ai.Budget.Get(area);
                var resources = budget.GetAllResources();
                foreach (var resource in resources)
                {
                    // TryAdd fails when the type was already seen in an earlier area, so the
                    // amount is added to the running sum instead.
                    if (!summedBudgetResources.TryAdd(resource.Type, resource.Amount))
                    {
                        summedBudgetResources[resource.Type] += resource.Amount;
                    }
                }
            }

            foreach (var budgetValue in summedBudgetResources)
            {
                var actual = team.Resources.GetResource(budgetValue.Key).Amount;
                if (actual != budgetValue.Value)
                {
                    UnityEngine.Debug.LogError($"Team ID:{team.Id} - {budgetValue.Key} summed budget at {budgetValue.Value} but actual amount is {actual}. Will reset the budget as a fallback");
                    sane = false;
                }
            }

            // The default rebuild runs only when the caller allows it; RebalanceAll turns this off
            // so the two methods cannot call each other without end.
            if (!sane && rebalanceOnFailure)
            {
                RebalanceAll(team, DefaultSplit);
            }

            return sane;
        }
    }
}
