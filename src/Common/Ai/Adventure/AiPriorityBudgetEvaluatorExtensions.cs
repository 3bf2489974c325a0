/*
 * Adds a budget check that, when it passes, withdraws the cost from the given resources. Repeated
 * calls on one working wallet then reserve spending step by step.
 */
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public static class AiPriorityBudgetEvaluatorExtensions
    {
        public static bool CheckCanSpendAndThenUpdateWallet(this PriorityBudget budget, ITeamState team,
            ITeamResourcesState resources, Cost cost, uint priority = 0)
        {
            if (!budget.CanSpend(team, resources, cost, priority)) return false;

            resources.WithdrawCost(cost);
            return true;
        }
    }
}
