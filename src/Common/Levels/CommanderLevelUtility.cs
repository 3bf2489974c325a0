/*
 * Converts between commander experience and level, and caps an experience gain at a level limit.
 * Levels 1 to 30 use a fixed table of thresholds, and each level above 30 costs a flat 20000
 * experience more. GetLevelFromExperience and LimitXpGainPossible both work from
 * GetExperienceForLevel, so a change to the table shifts both the level a commander reaches and
 * where gains stop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Common.Levels
{
    // All Levels in one place so other places do not need to depend on the Levels
    public static class CommanderLevelUtility
    {
        /// <summary>
        /// Level 30 is the last table entry and the point where thresholds become linear. It is
        /// used both as the boundary and as the base for levels above it.
        /// </summary>
        const int _algorithmicStartLevel = 30;
        const int _algorithmicExperiencePerLevel = 20000;
        
        public static int GetLevelFromExperience(int experience)
        {
            // Zero or negative experience always counts as level 1.
            if (experience <= 0)
            {
                return 1;
            }

            int experienceForMaxLevel = GetExperienceForLevel(_algorithmicStartLevel);
            // At or above the level 30 threshold of 240000, the level is computed rather than
            // looked up. For example, 285000 leaves 45000, which floors to 2 extra levels, giving
            // level 32. Exactly 240000 leaves 0 and stays at level 30.
            if (experience >= experienceForMaxLevel)
            {
                var expremain = experience - experienceForMaxLevel;
                var levelIncrease = expremain > 0 ? Mathf.FloorToInt(expremain / (float)_algorithmicExperiencePerLevel) : 0;

                return _algorithmicStartLevel + levelIncrease;
            }

            // Scans downward from 29 and returns the first level whose threshold the experience
            // meets. Level 1 needs 0, so any positive experience below 240000 is matched by level
            // 1 at the latest.
            for (int level = _algorithmicStartLevel-1; level >= 1; level--)
            {
                if (experience >= GetExperienceForLevel(level))
                {
                    return level;
                }
            }

            throw new InvalidOperationException("Could not get level from experience. Invalid Experience value:" + experience);
        }

        /// <summary>
        /// Above 30, each level adds 20000 to the level 30 threshold. For example, level 32 needs
        /// 240000 + 2 × 20000 = 280000.
        /// </summary>
        public static int GetExperienceForLevel(int level)
        {
            if (level > _algorithmicStartLevel)
            {
                int levelAboveMax = level - _algorithmicStartLevel;
                return GetExperienceForLevel(_algorithmicStartLevel) + levelAboveMax * _algorithmicExperiencePerLevel;
            }

            switch (level)
            {
                case 1:
                    return 0;
                case 2:
                    return 500;
                case 3:
                    return 1500;
                case 4:
                    return 2500;
                case 5:
                    return 4000;
                case 6:
                    return 5500;
                case 7:
                    return 7000;
                case 8:
                    return 9000;
                case 9:
                    return 11000;
                case 10:
                    return 13000;
                case 11:
                    return 16000;
                case 12:
                    return 20000;
                case 13:
                    return 25000;
                case 14:
                    return 31000;
                case 15:
                    return 38000;
                case 16:
                    return 46000;
                case 17:
                    return 55000;
                case 18:
                    return 65000;
                case 19:
                    return 75000;
                case 20:
                    return 85000;
                case 21:
                    return 96000;
                case 22:
                    return 108000;
                case 23:
                    return 121000;
                case 24:
                    return 135000;
                case 25:
                    return 150000;
                case 26:
                    return 166000;
                case 27:
                    return 183000;
                case 28:
                    return 201000;
                case 29:
                    return 220000;
                case 30:
                    return 240000;
                // Levels of 0 or below land here and need 0 experience, the same as level 1.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the gain reduced so that experience stops at the threshold of the lowest
        /// applicable level limit. For example, with limit level 10 (13000), current 12000 and gain
        /// 5000, the result is 1000. If the commander already holds more than the limit's
        /// threshold, the difference and so the result are negative.
        /// </summary>
        public static int LimitXpGainPossible(int originalXpGain, ICommanderState commander, ICommonTeamFacade teamFacade, IAiAdventureDifficultySettings aiAdventureDifficultySettings)
        {
            int commanderLevelLimit = int.MaxValue;
            var (hasTeamLimit, teamLimitValue) = teamFacade.CommanderLevelLimit(commander.TeamId);
            if (hasTeamLimit)
            {
                commanderLevelLimit = teamLimitValue;
            }
            // The difficulty setting's limit is always combined with Min, so it caps even when the
            // team has no limit.
            commanderLevelLimit = Math.Min(commanderLevelLimit, aiAdventureDifficultySettings.GetCommanderLevelLimit(commander.TeamId));

            // this is hard limit where no more xp should be gained
            if (commanderLevelLimit < int.MaxValue)
            {
                var xpForLimit = GetExperienceForLevel(commanderLevelLimit);
                var currentExperience = commander.Stats.Experience;
                var remainingXpUntilLimit = xpForLimit - currentExperience;
                
                return Math.Min(originalXpGain, remainingXpUntilLimit);
            }

            return originalXpGain;
        }
    }
}
