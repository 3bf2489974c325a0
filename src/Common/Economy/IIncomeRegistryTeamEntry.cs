/*
 * Declares one team's income record. Incomes are registered and unregistered by a unique integer
 * id together with a source type, and read back per resource, as troop references, or as all
 * entries. HasEntry lets callers check an id before registering it.
 */
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
	public interface IIncomeRegistryTeamEntry
	{
		public void RegisterIncome(int uniqueId, IncomeDefinition income, IncomeSourceType incomeType);

		public void UnregisterIncome(int uniqueId);

		public Resource GetIncome(ResourceType resource);

		public TroopReference[] GetTroopIncome();

		public TroopReference GetTroopIncome(int factionIndex, int troopIndex, TroopUpgradeType upgradeType);

		public int TeamId { get;  }

		public IncomeRegistryEntry[] AllEntries { get; }

		public bool HasEntry(int uniqueId);
	}
}
