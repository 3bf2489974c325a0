/*
 * Randomizes an exotic resource reward. Randomize reseeds UnityEngine.Random, picks one of
 * Resource.exoticResourceTypes, and draws an amount from AmountMinMax. It returns a
 * RuntimeRewardResource whose min and max both equal that amount.
 */
using System;
using SongsOfConquest.Common.Economy;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardRandomExoticResource
    {
        public MinMax AmountMinMax;

        public RuntimeRewardResource Randomize(int randomSeed)
        {
            UnityEngine.Random.InitState(randomSeed);
            var exoticResourceTypes = Resource.exoticResourceTypes;
            // Integer Range excludes its upper bound, so the index always falls inside the array.
            var randomIndex = UnityEngine.Random.Range(0, exoticResourceTypes.Length);
            var randomType = exoticResourceTypes[randomIndex];

            var randomAmount = Mathf.RoundToInt(AmountMinMax.GetRandomValue());
            // If Gold is the picked type, the amount goes through RoundToNearestMultiplier(100).
            if (randomType == ResourceType.Gold)
            {
                randomAmount = randomAmount.RoundToNearestMultiplier(100);
            }
            return new RuntimeRewardResource
            {
                Type = randomType,
                AmountMinMax = new MinMax(randomAmount, randomAmount)
            };
        }

        /// <summary>
        /// Expected amount per exotic type: the average divided by the type count and rounded up.
        /// For example, an average of 10 over 4 types gives ceil(2.5) = 3.
        /// </summary>
        public int GetAverageValue()
        {
            int exoticTypeCount = Resource.exoticResourceTypes.Length;
            return Mathf.CeilToInt((float)AmountMinMax.average / exoticTypeCount);
        }
    }
}
