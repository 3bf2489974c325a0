/*
 * Clamps an AI score into one of two ranges: important scores between MinImportant and MaxScore,
 * others between MinScore and MaxUnimportant.
 */
using System;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public static class AdventureAiScoreUtility
    {
        public static float ClampScore(float score, bool isImportant)
        {
            return isImportant
                ? Math.Clamp(score, AdventureAiDefines.Scores.MinImportant, AdventureAiDefines.Scores.MaxScore)
                : Math.Clamp(score, AdventureAiDefines.Scores.MinScore, AdventureAiDefines.Scores.MaxUnimportant);
        }
    }
}
