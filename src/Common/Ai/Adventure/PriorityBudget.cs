/*
 * Evaluates and edits an AI team's spending plan, which is a list of prioritized cost entries
 * stored in the team's AI budget state. CanSpend and ResourcesAvailable work on a wallet returned
 * by Copy. They first subtract each entry whose priority is strictly higher than the caller's, so
 * lower-priority spending only sees what those reservations leave. Add, Remove and RemoveAll
 * change nothing themselves; they send AiAlterPriorityBudgetCommand requests. Entry ids come from
 * a counter that is seeded once from the highest id found across all teams' budgets.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class PriorityBudget
    {
        [Inject] private ICommandProcessor _commandProcessor;
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private bool _idConfigured = false;
        private uint _currentAvailableId = 0;

        /// <summary>
        /// Can this cost be payed after considering higher priority entries
        /// </summary>
        public bool CanSpend(ICommanderState commander, Cost cost, uint priority = 0)
        {
            var team = GetTeam(commander);
            return CanSpend(team, cost, priority);
        }

        public bool CanSpend(ITeamState team, Cost cost, uint priority = 0)
        {
            return CanSpend(team, team.Resources, cost, priority);
        }

        public bool CanSpend(ITeamState team, ITeamResourcesState resources, Cost cost, uint priority = 0)
        {
            // Fails at once if the cost does not fit even before any reservation is subtracted.
            if (!resources.CanAffordCost(cost)) return false;

            // Reservations are withdrawn from postBudgetWallet rather than from resources.
            var postBudgetWallet = resources.Copy();
            foreach (var entry in team.Ai.Budget.Entries)
            {
                // Only strictly higher priorities reserve funds. Example: at caller priority 2, an
                // entry with priority 3 is subtracted, while entries with priority 2 or 1 are
                // ignored.
                if (entry.Priority <= priority) continue;
                // A higher-priority entry that cannot be covered makes the check fail, even if the
                // cost alone would fit.
                if (!postBudgetWallet.CanAffordCost(entry.Cost)) return false;

                postBudgetWallet.WithdrawCost(entry.Cost);
            }

            return postBudgetWallet.CanAffordCost(cost);
        }

        public bool CanSpend(ICommanderState commander, ITeamResourcesState resources, Cost cost,
            uint priority = 0u)
        {
            var team = GetTeam(commander);
            return CanSpend(team, resources, cost, priority);
        }

        /// <summary>
        /// Gets the amount of the given resource type this passed naively could use to spend
        /// without going below fulfilling stuff defined in budget
        /// </summary>
        public ITeamResourcesState ResourcesAvailable(ICommanderState commander, uint priority = 0)
        {
            var team = GetTeam(commander);
            return ResourcesAvailable(team, priority);
        }

        public ITeamResourcesState ResourcesAvailable(ITeamState team, uint priority = 0)
        {
            var resourcesAvailableToSpend = team.Resources.Copy();
            foreach (var entry in team.Ai.Budget.Entries)
            {
                if (entry.Priority <= priority)
                    continue;

                // Unlike CanSpend, an unaffordable entry does not stop the calculation. Each of
                // its parts is subtracted and clamped at zero. Example: 100 gold and 5 wood
                // against an entry of 150 gold and 2 wood leaves 0 gold and 3 wood.
                if (!resourcesAvailableToSpend.CanAffordCost(entry.Cost))
                {
                    WithdrawIndividualCostEntries(resourcesAvailableToSpend, entry.Cost);
                }
                else
                {
                    resourcesAvailableToSpend.WithdrawCost(entry.Cost);
                }
            }

            return resourcesAvailableToSpend;
        }

        /// <summary>
        /// Withdraws the cost entries of a given cost, and if the result below zero, 
        /// sets to zero, and move on to the next one 
        /// </summary>
        private void WithdrawIndividualCostEntries(ITeamResourcesState resourcesToWithdrawFrom, Cost cost)
        {
            foreach (var entry in cost.CostEntries)
            {
                WithdrawClampedToZero(resourcesToWithdrawFrom, entry);
            }
        }

        private void WithdrawClampedToZero(ITeamResourcesState resourcesToWithdrawFrom,
            Cost.CostEntry costEntryToWithdraw)
        {
            var resourceToWithdrawFrom = resourcesToWithdrawFrom.GetResource(costEntryToWithdraw.Type);
            // The clamped amount is written back through the object returned by GetResource for
            // that type.
            resourceToWithdrawFrom.Amount = Mathf.Max(0, resourceToWithdrawFrom.Amount - costEntryToWithdraw.Amount);
        }

        public uint Add(ITeamState team, Cost cost, uint priority, BudgetCategory category)
        {
            // The id is taken locally before the request is sent, so the caller can keep it and
            // later pass it to Remove or TryGet.
            var id = GetId();
            _commandProcessor.SendRequest(
                Commands.AiAlterPriorityBudgetCommand.Request.ForAdding(team.Id, cost, priority, id, category));
            return id;
        }

        public void Remove(ITeamState team, uint budgetEntryId)
        {
            _commandProcessor.SendRequest(
                Commands.AiAlterPriorityBudgetCommand.Request.ForRemoving(team.Id, budgetEntryId));
        }

        public void RemoveAll(ITeamState team, BudgetCategory category)
        {
            _commandProcessor.SendRequest(
                Commands.AiAlterPriorityBudgetCommand.Request.ForRemovingAll(team.Id, category));
        }

        /// <summary>
        /// Does a linear search of the team's entries. On a miss it returns false and entry stays
        /// null.
        /// </summary>
        public bool TryGet(ITeamState team, uint budgetEntryId, out PriorityBudgetState.Entry entry)
        {
            entry = null;
            foreach (var sEntry in team.Ai.Budget.Entries)
            {
                if (sEntry.Id == budgetEntryId)
                {
                    entry = sEntry;
                    return true;
                }
            }

            return false;
        }

        private ITeamState GetTeam(ICommanderState commander)
        {
            return _adventureFacade.Teams.Get(commander.TeamId);
        }

        private uint GetId()
        {
            // The counter is seeded on the first Add only; every later id is the previous one plus
            // one.
            if (!_idConfigured)
            {
                // Example: if the highest existing id is 7, the next ids are 8, 9 and so on. With
                // no entries anywhere, the first id is 1.
                _currentAvailableId = GetHighestExistingId() + 1;
                _idConfigured = true;
            }

            return _currentAvailableId++;
        }

        private uint GetHighestExistingId()
        {
            uint id = 0;
            foreach (var team in _adventureFacade.Teams.All)
            {
                foreach (var entry in team.Ai.Budget.Entries)
                {
                    if (entry.Id >= id)
                    {
                        id = entry.Id;
                    }
                }
            }

            return id;
        }
    }
}
