/*
 * Maps an AI difficulty to the extra share of income it earns, as a fraction: Simple earns none,
 * Fair earns 0.1 in campaigns and 0.5 otherwise.
 */
using System;

namespace SongsOfConquest.Common.Ai {
    public static class AiModeExtensions {
        /// <summary>
        /// Any difficulty other than Simple or Fair throws ArgumentOutOfRangeException.
        /// </summary>
        public static float ExtraGoldIncomePercentage(this AiDifficulty aiMode, bool isCampaign) => aiMode switch {
            AiDifficulty.Simple => 0f,
            AiDifficulty.Fair => isCampaign ? 0.1f : 0.5f,
            _ => throw new ArgumentOutOfRangeException(nameof(aiMode), aiMode, null)
        };
        
        public static float ExtraResourcesIncomePercentage(this AiDifficulty aiMode, bool isCampaign) => aiMode switch {
            AiDifficulty.Simple => 0f,
            AiDifficulty.Fair => isCampaign ? 0.1f : 0.5f,
            _ => throw new ArgumentOutOfRangeException(nameof(aiMode), aiMode, null)
        };
    }
}
