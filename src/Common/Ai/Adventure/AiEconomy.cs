/*
 * Keeps, per AI team, an estimate of how much of each resource its planned buildings will cost,
 * split into recurring and non-recurring expenses, and answers GetExpense from those figures.
 * After the local client's adventure state sync, and whenever a team's preferences change,
 * CachePreferences walks the team's AI build plans, resolves each building or upgrade entry to its
 * blueprint, and merges the costs into two per-resource dictionaries. Recurring figures come from
 * the troop costs of income generators, and non-recurring ones from the building's own cost and
 * its level upgrades. Each team's results live in a NeedData entry in _teamData, keyed by team id,
 * which also holds per-resource need calculators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using static SongsOfConquest.Common.Economy.Cost;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiEconomy : IAiEconomy, IInitializable, IDisposable
    {
        #region Injected Properties

        [Inject]
        private IConvertTownTable _convertTownTable;
        
        [Inject]
        private IFactionLookup _factionLookup;
        
        [Inject]
        private IResearchLookup _researchLookup;

        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        
        [Inject]
        private IGame _game;
        
        [Inject]
        private IPreferenceController _preferenceController;
        
        #endregion

        #region Initialize/Dispose

        /// <summary>
        /// Subscriptions must be in place before the first state sync completes, or no AI team gets
        /// its expenses cached until its preferences change.
        /// </summary>
        public void Initialize()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _preferenceController.OnPreferencesChanged += HandlePreferencesChanged;
        }

        /// <summary>
        /// Removes the same two handlers added in Initialize, so any handler added there needs a
        /// matching removal here.
        /// </summary>
        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _preferenceController.OnPreferencesChanged -= HandlePreferencesChanged;
        }

        private void HandleSyncAdventureStateComplete(OnSyncAdventureStateCompletePayload payload)
        {
            // Want to compose the expenses once the game state is loaded
            if (payload.ClientId == _game.client.ClientID)
            {
                // Every AI team is rebuilt here, not only the one whose state synced, and syncs
                // for other clients are ignored.
                Setup();
            }
        }
        
        private void HandlePreferencesChanged(OnPreferencesChangedPayload payload)
        {
            // Runs for whichever team the payload names, with no check that it is an AI player,
            // unlike Setup.
            CachePreferences(payload.Team);
        }

        private void Setup()
        {
            foreach (var team in _adventureFacade.Teams.All.Where(t => t.IsAiPlayer()))
            {
                CachePreferences(team);
            }
        }

        private void CachePreferences(ITeamState team)
        {
            // A known team keeps its need calculators and only loses its cached expenses. A new
            // team gets a NeedData first, because the cache writes below index _teamData by team
            // id and would throw for a missing key.
            if (_teamData.ContainsKey(team.Id))
            {
                _teamData[team.Id].ClearCache();
            }
            else
            {
                //we want to do this at least once to initialize the data for the ai ahead of other ai actions that could fire
                InitData(team, Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>());
            }

            // Costs are gathered in local dictionaries first, so the max-per-resource merge in
            // AddOrIncrement finishes before anything reaches the caches.
            var recurringExpense = new Dictionary<ResourceType, int>();
            var nonRecurringExpense = new Dictionary<ResourceType, int>();
            
            team.Ai.SelectorState.Entries
                .Where(e => e.Preference.BuildPlans.Any())
                .ForEach(pe =>
                {
                    pe.Preference.BuildPlans.ForEach(bp =>
                    {
                        bp.Entries.ForEach(e =>
                        {
                            switch (e.type)
                            {
                                case AiPlanEntryType.Building:
                                // Buildings and upgrades are handled the same way: both resolve
                                // through the faction's town table to a building whose full cost
                                // profile, including every upgrade level, is added.
                                case AiPlanEntryType.Upgrade:
                                    var building = _convertTownTable.GetBuilding(team.FactionIndex, e.buildingType);
                                    AddFromBuilding(recurringExpense, nonRecurringExpense, building);
                                    break;
                                // Research entries add nothing to either expense.
                                case AiPlanEntryType.Research:
                                    break;
                                default:
                                    // Any other entry type aborts the whole rebuild before the
                                    // cache writes below, leaving this team's caches empty.
                                    throw new ArgumentOutOfRangeException();
                            }
                        });
                    });
                });
            
            // The caches were emptied or newly created above, so each resource type is added once
            // per rebuild.
            recurringExpense.ForEach(kvp =>
            {
                _teamData[team.Id].RecurringExpenseCache.Add(kvp.Key, kvp.Value);
            });
            
            nonRecurringExpense.ForEach(kvp =>
            {
                _teamData[team.Id].NonRecurringExpenseCache.Add(kvp.Key, kvp.Value);
            });
        }

        /// <summary>
        /// Checks three optional blueprint components. A building with none of them adds nothing,
        /// and one with several feeds both dictionaries.
        /// </summary>
        private void AddFromBuilding(Dictionary<ResourceType, int> recurringExpenseToAddTo,
            Dictionary<ResourceType, int> nonRecurringExpenseToAddTo, AdventureMapEntities building)
        {
            var entityBlueprint = _adventureFacade.MapEntities.GetBlueprint(building);
            if (entityBlueprint.TryGetComponentBlueprint(out IncomeGeneratorComponent incomeGenerator))
            {
                AddExpenseFromIncomeGenerators(recurringExpenseToAddTo, incomeGenerator);
            }
            
            if (entityBlueprint.TryGetComponentBlueprint(out IsBuildingComponent isBuilding))
            {
                AddExpenseFromBuilding(nonRecurringExpenseToAddTo, isBuilding);
            }
            
            if (entityBlueprint.TryGetComponentBlueprint(out LevelComponent level))
            {
                AddExpenseFromBuildingUpgrades(nonRecurringExpenseToAddTo, level);
            }
        }

        private void AddFromResearch(Dictionary<ResourceType, int> recurringExpenseToAddTo,
            Dictionary<ResourceType, int> nonRecurringExpenseToAddTo, ResearchTypes research)
        {
            // Adds each research cost entry as a non-recurring expense and leaves the recurring
            // dictionary untouched.
            var resource = _researchLookup.GetDefinition(research);
            resource.Requirements.Cost.CostEntries.ForEach(c => AddOrIncrement(nonRecurringExpenseToAddTo, c));
        }

        private void AddExpenseFromBuilding(Dictionary<ResourceType, int> expenseToAddTo, IsBuildingComponent component)
        {
            component.Requirements.Cost.CostEntries.ForEach(c => AddOrIncrement(expenseToAddTo, c));
        }
        
        private void AddExpenseFromBuildingUpgrades(Dictionary<ResourceType, int> expenseToAddTo, LevelComponent component)
        {
            // Each upgrade level's cost goes through AddOrIncrement, so only the dearest level per
            // resource survives, not their total.
            component.LevelUpgrades.ForEach(l =>
            {
                l.Requirements.Cost.CostEntries.ForEach(c => AddOrIncrement(expenseToAddTo, c));
            });
        }

        private void AddExpenseFromIncomeGenerators(Dictionary<ResourceType, int> recurringExpensesToAddTo, 
            IncomeGeneratorComponent component)
        {
            // Recurring cost is the base cost of every troop that any income level produces. For
            // example, troops costing 30 and 50 gold give a recurring gold expense of 50.
            component.IncomePerLevel.ForEach(income =>
            {
                income.Definition.Troops.ForEach(troop =>
                {
                    _factionLookup.GetBaseTroopCost(troop.Reference).CostEntries.ForEach(c => AddOrIncrement(recurringExpensesToAddTo, c));
                });
            });
        }
        
        private void InitData(ITeamState team, IEnumerable<ResourceType> resourceTypes)
        {
            // Every ResourceType gets its own pair of fresh calculators, so GetNeed never misses a
            // key for a team created here.
            var need = new Dictionary<ResourceType, (IncomeNeedCalculator, WalletNeedCalculator)>();
            foreach (var resourceType in resourceTypes)
            {
                need.Add(resourceType, (new IncomeNeedCalculator(), new WalletNeedCalculator()));
            }
            
            _teamData.Add(team.Id, new NeedData(need));
        }

        #endregion

        #region IAiEconomy

        /// <summary>
        /// Returns 0 when the team has no data or the resource has no cached figure. An undefined
        /// expense type throws.
        /// </summary>
        public int GetExpense(ITeamState team, ResourceType resourceType, AiExpenseType expenseType)
        {
            switch (expenseType)
            {
                case AiExpenseType.Recurring:
                    return RecurringExpense(team, resourceType);
                case AiExpenseType.NonRecurring:
                    return NonRecurringExpense(team, resourceType);
                default:
                    throw new ArgumentOutOfRangeException(nameof(expenseType), expenseType, null);
            }
        }
        
        private int RecurringExpense(ITeamState team, ResourceType type)
        {
            if (_teamData != null && _teamData.TryGetValue(team.Id, out var need) && need.RecurringExpenseCache.TryGetFromCache(type, out var expense))
            {
                return expense;
            }

            return 0;
        }
        
        private int NonRecurringExpense(ITeamState team, ResourceType type)
        {
            if (_teamData != null && _teamData.TryGetValue(team.Id, out var need) && need.NonRecurringExpenseCache.TryGetFromCache(type, out var expense))
            {
                return expense;
            }

            return 0;
        }
        
        /// <summary>
        /// Holds the state for one team: the need calculators, created once and kept across
        /// rebuilds, plus the two expense caches that ClearCache empties.
        /// </summary>
        private class NeedData
        {
            public IDictionary<ResourceType, (IncomeNeedCalculator,WalletNeedCalculator)> Needs { get; }

            public SimpleCache<ResourceType, int> RecurringExpenseCache = new SimpleCache<ResourceType, int>();
            public SimpleCache<ResourceType, int> NonRecurringExpenseCache = new SimpleCache<ResourceType, int>();
            
            public NeedData(IDictionary<ResourceType, (IncomeNeedCalculator,WalletNeedCalculator)> needs)
            {
                Needs = needs;
            }

            /// <summary>
            /// Reads the current scores of the income and wallet calculators for one resource, and
            /// throws if that resource was not registered at construction.
            /// </summary>
            public (AiUtilityScore incomeNeedScore, AiUtilityScore walletNeedScore) GetNeed(ResourceType type)
            {
                var need = Needs[type];
                return (need.Item1.NeedScore, need.Item2.NeedScore);
            }

            public void ClearCache()
            {
                RecurringExpenseCache.Clear();
                NonRecurringExpenseCache.Clear();
            }
        }

        #endregion
        
        #region Utilities

        /// <summary>
        /// Merges by maximum, not by sum. Entries of 200 and 500 gold leave 500, and a later 300
        /// leaves it at 500.
        /// </summary>
        private static void AddOrIncrement(Dictionary<ResourceType, int> expensesToAddTo, CostEntry costEntry)
        {
            if (expensesToAddTo.ContainsKey(costEntry.Type))
            {
                expensesToAddTo[costEntry.Type] = Mathf.Max(costEntry.Amount, expensesToAddTo[costEntry.Type]);                    
            }
            else
            {
                expensesToAddTo.Add(costEntry.Type, costEntry.Amount);
            }
        }
        
        
        /// <summary>
        /// Maps team id to NeedData. Entries are added by InitData and are never removed here.
        /// </summary>
        private IDictionary<int, NeedData> _teamData = new Dictionary<int, NeedData>();

        #endregion
    }
}
