/*
 * Random faction troop request. Randomize reseeds UnityEngine.Random and draws a tier, then a
 * cost. It returns a new instance with each range collapsed to one rounded value and the upgrade
 * type copied.
 */
using System;
using UnityEngine;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardRandomTroopInFaction
    {
        
        public MinMax TierMinMax;
        public MinMax CostMinMax;
        public TroopUpgradeType UpgradeType;

        public RuntimeRewardRandomTroopInFaction Randomize(int randomSeed)
        {
            UnityEngine.Random.InitState(randomSeed);
            var runtime = new RuntimeRewardRandomTroopInFaction();
            // Example: a tier range of 1 to 3 that draws 2.4 rounds to 2 and is stored as
            // MinMax(2, 2).
            var randomTier = Mathf.RoundToInt(TierMinMax.GetRandomValue());
            var randomCost = Mathf.RoundToInt(CostMinMax.GetRandomValue());
            runtime.TierMinMax = new MinMax(randomTier, randomTier);
            runtime.CostMinMax = new MinMax(randomCost, randomCost);
            runtime.UpgradeType = UpgradeType;
            return runtime;
        }
    }
}
