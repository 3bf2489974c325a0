/*
 * Keeps, for each AI team, a per-resource total of what that team is expected to spend and answers
 * lookups through GetExpense. Recurring costs come from troop purchases at owned recruitment
 * pools, and one-off costs come from wanted research and building level upgrades. CacheExpenses
 * rebuilds a team's totals when a new turn starts, when an entity owned by an AI team is created
 * or destroyed, or when this client finishes a state resync. Each rebuild sums costs in three
 * passes into temporary dictionaries, then clears or creates the team's NeedData and copies the
 * sums into its two caches. Reads made before a team's first rebuild return 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiExpenses : IAiExpenses, IInitializable, IDisposable
    {
        [Inject] private IResearchLookup _researchLookup;
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IGame _game;
        [Inject] private IAiPool _aiPool;

        /// <summary>
        /// Per-team record held in _teamData: an income and a wallet need calculator for every
        /// ResourceType, plus the two expense caches that GetExpense reads.
        /// </summary>
        private class NeedData
        {
            public IDictionary<ResourceType, (IncomeNeedCalculator, WalletNeedCalculator)> Needs { get; }
            public SimpleCache<ResourceType, int> RecurringExpenseCache = new();
            public SimpleCache<ResourceType, int> NonRecurringExpenseCache = new();

            public NeedData(IDictionary<ResourceType, (IncomeNeedCalculator, WalletNeedCalculator)> needs)
            {
                Needs = needs;
            }

            /// <summary>
            /// Returns the current NeedScore of the type's two calculators as they stand, without
            /// running Calculate; InitData fills every ResourceType value, so a defined type always
            /// finds an entry.
            /// </summary>
            public (AiUtilityScore incomeNeedScore, AiUtilityScore walletNeedScore) GetNeed(ResourceType type)
            {
                (IncomeNeedCalculator IncomeNeedCalc, WalletNeedCalculator WalletNeedCalc) need = Needs[type];
                return (need.IncomeNeedCalc.NeedScore, need.WalletNeedCalc.NeedScore);
            }

            /// <summary>
            /// Runs before a rebuild refills the caches, so a resource type that no longer has any
            /// cost reads as 0 instead of keeping the previous rebuild's value.
            /// </summary>
            public void ClearCache()
            {
                RecurringExpenseCache.Clear();
                NonRecurringExpenseCache.Clear();
            }
        }

        /// <summary>
        /// Keyed by team id; an entry is created on a team's first rebuild and is afterwards only
        /// cleared and refilled, never removed.
        /// </summary>
        private IDictionary<int, NeedData> _teamData = new Dictionary<int, NeedData>();

        /// <summary>
        /// Dispose removes exactly these four handlers; without that the facade would keep calling
        /// into a disposed instance.
        /// </summary>
        public void Initialize()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
        }
        
        #region subscriptions

        /// <summary>
        /// Unlike Setup, this does not check IsAlive, so every AI team listed in the new-turn
        /// payload is rebuilt.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            foreach (var teamData in payload.NewTurn.Teams)
            {
                var teamState = _adventureFacade.Teams.Get(teamData.TeamId);
                if (teamState.IsAiPlayer())
                {
                    CacheExpenses(teamState);
                }
            }
        }

        /// <summary>
        /// The owning team comes from the payload rather than from a MapEntities lookup as in
        /// HandleMapEntityCreated; entities owned by human players cause no rebuild.
        /// </summary>
        private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload)
        {
            var owningTeam = _adventureFacade.Teams.Get(payload.OwningTeamId);
            if (!owningTeam.IsAiPlayer())
            {
                return;
            }
            
            CacheExpenses(owningTeam);
        }

        private void HandleMapEntityCreated(int mapEntityId)
        {
            var owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(mapEntityId);
            var owningTeam = _adventureFacade.Teams.Get(owningTeamId);
            
            if (!owningTeam.IsAiPlayer())
            {
                return;
            }
            
            CacheExpenses(owningTeam);
        }

        /// <summary>
        /// Only a resync addressed to this client's id triggers a full Setup; resyncs for other
        /// clients are ignored.
        /// </summary>
        private void HandleSyncAdventureStateComplete(OnSyncAdventureStateCompletePayload payload)
        {
            if (payload.ClientId == _game.client.ClientID)
            {
                //Our client id is the same as the resync we received. Our team was resynced.
                Setup();
            }
        }

        #endregion

        #region Execution

        /// <summary>
        /// Caches the expenses of every living AI team
        /// </summary>
        private void Setup()
        {
            foreach (var teamState in _adventureFacade.Teams.All)
            {
                if (teamState.IsAiPlayer() && teamState.IsAlive)
                {
                    CacheExpenses(teamState);
                }
            }
        }

        /// <summary>
        /// Loops through all the teams map entites and caches what their expenses are
        /// Expenses are the recurring and non-recurring costs per resource type
        /// </summary>
        private void CacheExpenses(ITeamState team)
        {
            // Totals are summed here first, and the team's caches are touched only after all three
            // passes have finished.
            var recurringExpense = new Dictionary<ResourceType, int>();
            var nonRecurringExpense = new Dictionary<ResourceType, int>();
            
            AddExpenses(team, recurringExpense, nonRecurringExpense);

            // An existing entry is emptied and reused and keeps its need calculators; a team seen
            // for the first time gets a new NeedData with one calculator pair per ResourceType
            // value.
            if (_teamData.ContainsKey(team.Id))
            {
                _teamData[team.Id].ClearCache();       
            }
            else
            {
                InitData(team, Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>());
            }
            
            // Copies each summed total into the cache; for example, a recurring wood total of 15
            // is stored under wood and later returned by GetExpense(team, wood, Recurring).
            recurringExpense.ForEach(kvp => _teamData[team.Id].RecurringExpenseCache.Add(kvp.Key, kvp.Value));
            nonRecurringExpense.ForEach(kvp => _teamData[team.Id].NonRecurringExpenseCache.Add(kvp.Key, kvp.Value));
        }

        /// <summary>
        /// Research and level upgrades feed nonRecurringExpense and troop purchases feed
        /// recurringExpense; each pass only adds, so the order of the passes does not change the
        /// sums.
        /// </summary>
        private void AddExpenses(ITeamState team, Dictionary<ResourceType, int> recurringExpense,
            Dictionary<ResourceType, int> nonRecurringExpense)
        {
            AddResearchExpenseFromBuiltBuildings(team, recurringExpense, nonRecurringExpense);
            AddTroopExpenseFromBuiltBuildings(team, recurringExpense, nonRecurringExpense);
            AddBuildingUpgradeForBuiltBuildings(team, recurringExpense, nonRecurringExpense);
        }

        private void AddResearchExpenseFromBuiltBuildings(ITeamState team, Dictionary<ResourceType, int> recurringExpense,
            Dictionary<ResourceType, int> nonRecurringExpense)
        {
            // One pooled calculator serves every research of every entity and is reinitialized
            // with the team and research before each Calculate.
            var needEvaluator = _aiPool.Calculator.Take<ResearchNeedCalculator>();
            foreach (var entity in GetOwnedEntities(team))
            {
                if (entity.TryGetAdventureMapEntity(out var entityType))
                {
                    foreach (var research in _researchLookup.GetResearchForBuilding(entityType))
                    {
                        // Research this team already holds at this entity is skipped, so only
                        // pending research counts as an expense.
                        if (_adventureFacade.Research.HasResearch(research, team.Id, entity.Id))
                        {
                            continue;
                        }

                        needEvaluator.Reinitialize(team, research);
                        needEvaluator.Calculate();

                        // Research scored at or below Discard is treated as unwanted, and its cost
                        // is left out.
                        if (needEvaluator.NeedScore <= AiUtilityScore.Discard)
                        {
                            continue;
                        }
                        
                        AddExpenseFromResearch(nonRecurringExpense, research);
                    }
                }
            }
        }
        
        private void AddTroopExpenseFromBuiltBuildings(ITeamState team, Dictionary<ResourceType, int> recurringExpense,
            Dictionary<ResourceType, int> nonRecurringExpense)
        {
            foreach (var entity in GetOwnedEntities(team))
            {
                // An entity with no adventure map entity type, no town recruitment pool, or null
                // CostEntries in its total purchase cost adds nothing; the null check keeps
                // AddCost from iterating a null collection.
                if (!entity.TryGetAdventureMapEntity(out var entityType) ||
                    !entity.TryGetComponent(out ITownRecruitmentPoolComponent component) ||
                    _adventureFacade.Troops.GetTotalPurchaseCost(component.AllIncomes, component, team).CostEntries == null)
                {
                    continue;
                }
                
                // The total purchase cost of all incomes in the pool goes into the recurring
                // total; for example, two pools costing 100 gold each give gold 200.
                AddCost(recurringExpense, _adventureFacade.Troops.GetTotalPurchaseCost(component.AllIncomes, component, team));
            }
        }
        
        

        private void AddBuildingUpgradeForBuiltBuildings(ITeamState team, Dictionary<ResourceType, int> recurringExpense,
            Dictionary<ResourceType, int> nonRecurringExpense)
        {
            foreach (var entity in GetOwnedEntities(team))
            {
                if (!entity.TryGetAdventureMapEntity(out var entityType) ||
                    !entity.TryGetComponent(out ILevelComponent component))
                {
                    continue;
                }
                
                // Every entry in LevelUpgrades is summed by the loop, whatever level the entity is
                // at now.
                AddExpenseFromBuildingUpgrades(nonRecurringExpense, component);
            }
        }


        private void AddExpenseFromResearch(Dictionary<ResourceType, int> expensesToAddTo, ResearchTypes research)
        {
            IResearchDefinition definition = _researchLookup.GetDefinition(research);
            AddCost(expensesToAddTo, definition.Requirements.Cost);
        }

        private void AddExpenseFromBuildingUpgrades(Dictionary<ResourceType, int> expenseToAddTo, ILevelComponent component)
        {
            for (var i = 0; i < component.LevelUpgrades.Length; i++)
            {
                AddCost(expenseToAddTo, component.LevelUpgrades[i].Requirements.Cost);
            }
        }

        /// <summary>
        /// Each entry goes through AddOrIncrement, so the same resource type from several entries
        /// or sources adds up.
        /// </summary>
        private void AddCost(Dictionary<ResourceType, int> addTo, Cost cost)
        {
            foreach (Cost.CostEntry costEntry in cost.CostEntries)
            {
                AddOrIncrement(addTo, costEntry);
            }
        }

        /// <summary>
        /// Called only when team.Id is not yet in _teamData, so this Add never meets a duplicate
        /// key.
        /// </summary>
        private void InitData(ITeamState team, IEnumerable<ResourceType> resourceTypes)
        {
            var needs = new Dictionary<ResourceType, (IncomeNeedCalculator, WalletNeedCalculator)>();
            foreach (var resourceType in resourceTypes)
            {
                needs.Add(resourceType, (new IncomeNeedCalculator(), new WalletNeedCalculator()));
            }
            
            _teamData.Add(team.Id, new NeedData(needs));
        }

        private int RecurringExpense(ITeamState team, ResourceType type)
        {
            // A team that has never been rebuilt, or a resource type with no cached cost, reads as
            // 0 rather than throwing.
            if (_teamData != null && _teamData.TryGetValue(team.Id, out var teamData))
            {
                return teamData.RecurringExpenseCache.TryGetFromCache(type, out var expense) ? expense : 0;
            }
            return 0;
        }

        private int NonRecurringExpense(ITeamState team, ResourceType type)
        {
            if (_teamData != null && _teamData.TryGetValue(team.Id, out var teamData))
            {
                return teamData.NonRecurringExpenseCache.TryGetFromCache(type, out var expense) ? expense : 0;
            }
            return 0;
        }

        /// <summary>
        /// TryAdd inserts the first amount for a type and later amounts are added to it; for
        /// example, wood 10 and then wood 5 leaves wood 15.
        /// </summary>
        private void AddOrIncrement(Dictionary<ResourceType, int> expensesToAddTo, Cost.CostEntry costEntry)
        {
            if (!expensesToAddTo.TryAdd(costEntry.Type, costEntry.Amount))
            {
                expensesToAddTo[costEntry.Type] += costEntry.Amount;
            }
        }

        private IEnumerable<IMapEntity> GetOwnedEntities(ITeamState team)
        {
            return _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id);
        }

        #endregion

        #region IAiExpenses

        /// <summary>
        /// Picks the matching cache from expenseType; any value other than Recurring or
        /// NonRecurring throws ArgumentOutOfRangeException.
        /// </summary>
        public int GetExpense(ITeamState team, ResourceType resourceType, AiExpenseType expenseType)
        {
            return expenseType switch
            {
                AiExpenseType.Recurring => RecurringExpense(team, resourceType),
                AiExpenseType.NonRecurring => NonRecurringExpense(team, resourceType),
                _ => throw new ArgumentOutOfRangeException(nameof(expenseType), expenseType, null)
            };
        }

        #endregion
    }
}
