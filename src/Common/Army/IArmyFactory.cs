/*
 * Builds armies and troops within a cost budget. The Create overloads narrow the choice by
 * faction, by a tier range or tier list, and by allowed upgrade types; the fullest form also takes
 * a random seed that defaults to -1. CreateTroops returns a TroopReference array instead of an
 * ArmyReference, and CreateTroop makes a single troop.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Army
{
	public interface IArmyFactory
	{
		ArmyReference Create(int maxCost, int numberOfTroops);
		ArmyReference Create(int maxCost, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes);

		ArmyReference Create(int maxCost, int factionIndex, int numberOfTroops);

		ArmyReference Create(int maxCost, MinMax allowedTiers, int numberOfTroops);
		ArmyReference Create(int maxCost, int factionIndex, MinMax allowedTiers, int numberOfTroops);

		ArmyReference Create(int maxCost, int factionIndex, int[] allowedTiers, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes, int randomSeed = -1);
		TroopReference[] CreateTroops(int maxCost, int factionIndex, int[] allowedTiers, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes, int randomSeed = -1);

		TroopReference CreateTroop(float maxGoldCost, MinMax tierRange, int factionIndex, TroopUpgradeType upgradeType = TroopUpgradeType.Vanilla);
		int GetRandomFactionIndex();
	}
}
