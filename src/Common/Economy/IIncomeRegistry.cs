/*
 * Declares a registry that hands out the income entry for a team id.
 */
using ModManagement;

namespace SongsOfConquest.Common.Economy
{
	public interface IIncomeRegistry
	{
		IIncomeRegistryTeamEntry GetTeamIncome(int teamId);
	}
}
