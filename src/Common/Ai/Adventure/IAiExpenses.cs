using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public interface IAiExpenses
	{
		// Given a resource type it will provide the current expenses that a team has for future actions
		int GetExpense(ITeamState team, ResourceType resourceType, AiExpenseType expenseType);
	}
}
