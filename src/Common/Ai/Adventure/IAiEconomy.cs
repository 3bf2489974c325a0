/*
 * Returns a team's integer expense of one resource type for an AI expense category.
 */
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public interface IAiEconomy
    {
        int GetExpense(ITeamState team, ResourceType resourceType, AiExpenseType expenseType);
    }
}
