using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public static class FactionLookupExtensions
    {
        /// <summary>
        /// Gets the cost of buying the troop after applying other bacteria such as discounts, if any.
        /// </summary>
        public static Cost GetTotalPurchaseCost(this IFactionLookup factionLookup, TroopReference[] troopReferences, IRecruitmentPoolComponent recruitmentPool) {
            // Sums the costs of all references; an empty array gives an empty cost.
            var cost = new Cost();
            for (int i = 0; i < troopReferences.Length; i++) {
                cost.Append(factionLookup.GetTotalPurchaseCost(troopReferences[i], recruitmentPool));
            }
            return cost;
        }
        
        /// <summary>
        /// Gets the cost of buying the troop after applying other bacteria such as discounts, if any.
        /// </summary>
        public static Cost GetTotalPurchaseCost(this IFactionLookup factionLookup, TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool)
        {
            return factionLookup.GetTotalPurchaseCost(troopReference, recruitmentPool, troopReference.Size);
        }

        /// <summary>
        /// Gets the cost of buying the troop after applying other bacteria such as discounts.
        /// </summary>
        /// <param name="size">This is the size of the returned cost</param>
        public static Cost GetTotalPurchaseCost(this IFactionLookup factionLookup, TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool, int size)
        {             
            var totalCost = factionLookup.GetBaseTroopCost(troopReference, size);

            // Custom unit cost multiplier - known when making purchases
            if (recruitmentPool != null && recruitmentPool.UnitCostMultiplier != 1f)
            {
                for (int i = 0; i < totalCost.CostEntries.Count; i++)
                {
                    if (totalCost.CostEntries[i].Type != ResourceType.Gold) {
                        continue;
                    }
                    
                    var originalCost = totalCost.CostEntries[i].Amount;
                    totalCost.CostEntries[i] = new Cost.CostEntry(ResourceType.Gold, Mathf.RoundToInt(originalCost * recruitmentPool.UnitCostMultiplier));
                    // Stops after the first gold entry, so only one gold entry is scaled.
                    break;
                }
            }

            return totalCost;
        }

        /// <summary>
        /// Uses the troop's current size as the cost size.
        /// </summary>
        public static Cost GetTotalUpgradeCost(this IFactionLookup factionLookup, TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool)
        {
            return factionLookup.GetTotalUpgradeCost(upgradeType, troop, recruitmentPool, troop.Stats.Size);
        }

        /// <summary>
        /// Gets the cost of upgrading the troop after applying other bacteria such as discounts.
        /// </summary>
        /// <param name="size">This is the size of the returned cost</param>
        public static Cost GetTotalUpgradeCost(this IFactionLookup factionLookup, TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool, int size) {       
            var totalCost = factionLookup.GetBaseTroopUpgradeCost(troop.Reference, size, upgradeType);
            // Unlike purchase cost, the multiplier applies to every resource and the pool must not
            // be null.
            totalCost.Multiply(recruitmentPool.UnitCostMultiplier);
            return totalCost;
        }
    }
}
