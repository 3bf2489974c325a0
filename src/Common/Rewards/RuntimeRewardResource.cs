/*
 * Resource reward with an amount range. Randomize returns a new instance whose range is a single
 * value, so running Randomize again on that result returns it unchanged.
 */
using System;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardResource
    {
        public ResourceType Type;
        public MinMax AmountMinMax;

        public RuntimeRewardResource Randomize(int randomSeed, int interactingTeam = -1, IAiAdventureDifficultySettings aiAdventureDifficultySettings = null)
        {
            UnityEngine.Random.InitState(randomSeed);
            var result = new RuntimeRewardResource();
            result.Type = Type;
            // A fixed range is copied as is and skips the gold rounding below.
            if (AmountMinMax.min == AmountMinMax.max)
            {
                result.AmountMinMax = AmountMinMax;
            }
            else
            {
                int randomAmount;
                // The difficulty settings choose the amount only when a settings object is given
                // and the team id is 0 or above; the default of -1 uses the plain random draw.
                if (aiAdventureDifficultySettings != null && interactingTeam >= 0)
                {
                    randomAmount = aiAdventureDifficultySettings.GetCappedRandomValue(interactingTeam, AmountMinMax);
                }
                else
                {
                    randomAmount = Mathf.RoundToInt(AmountMinMax.GetRandomValue());
                }
                if (Type == ResourceType.Gold)
                {
                    randomAmount = randomAmount.RoundToNearestMultiplier(100);
                }
                result.AmountMinMax = new MinMax(randomAmount, randomAmount);
            }
            return result;
        }
    }
}
