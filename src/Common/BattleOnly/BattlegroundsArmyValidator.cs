/*
 * Checks whether a battlegrounds army is allowed: it needs a commander name and a non-empty list
 * of troops from one faction whose summed base costs stay within fixed caps.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.BattleOnly
{
    public static class BattlegroundsArmyValidator
    {
        public static bool IsValidArmy(BattleOnlyArmyDefinition armyDefinition, IFactionLookup factionLookup)
        {
            if (string.IsNullOrEmpty(armyDefinition.Commander.Name))
            {
                return false;
            }
            return IsValidTroops(armyDefinition.Troops, factionLookup);
        }

        public static bool IsValidTroops(List<TroopReference> troops, IFactionLookup factionLookup)
        {
            if (troops is null || troops.Count == 0)
            {
                return false;
            }

            // Every troop must share the first troop's faction index, and the first mismatch ends
            // the check with false.
            var faction = troops[0].FactionIndex;
            for (int i = 1; i < troops.Count; i++)
            {
                if (troops[i].FactionIndex != faction)
                {
                    return false;
                }
            }

            int totalGold = 0, totalAmber = 0, totalWeave = 0, totalCelestial = 0;
            foreach (var  troopReference in troops)
            {
                // Each reference adds its base cost once, with no multiplication by stack size on
                // this path.
                foreach (var costEntry in factionLookup.GetBaseTroopCost(troopReference).CostEntries)
                {
                    switch (costEntry.Type)
                    {
                        case ResourceType.Gold:
                            totalGold += costEntry.Amount;
                            break;
                        case ResourceType.AncientAmber:
                            totalAmber += costEntry.Amount;
                            break;
                        case ResourceType.Glimmerweave:
                            totalWeave += costEntry.Amount;
                            break;
                        case ResourceType.CelestialOre:
                            totalCelestial += costEntry.Amount;
                            break;
                    }
                }
            }

            // Caps are inclusive at 30,000 gold and 10 of each other resource. For example, three
            // troops at 12,000 gold sum to 36,000 and fail, while two sum to 24,000 and pass. Cost
            // types outside the four cases above are ignored.
            return totalGold <= 30_000 && totalAmber <= 10 && totalWeave <= 10 && totalCelestial <= 10;
        }
    }
}
