/*
 * Derives facts about a commander from its state. These are the level and the progress toward the
 * next level, both from experience, and the share of movement left. The rest are simple checks on
 * ids, skill points and stats.
 */
using SongsOfConquest.Common.Levels;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public static class CommanderStateExtensions
    {
        public static int GetLevel(this ICommanderState state)
        {
            return CommanderLevelUtility.GetLevelFromExperience(state.Stats.Experience);
        }

        public static float GetLevelProgress(this ICommanderState state)
        {
            var currentLevel = state.GetLevel();
            float currentXP = state.Stats.Experience;

            float previousLevelXP = CommanderLevelUtility.GetExperienceForLevel(currentLevel);
            float thisLevelXP = CommanderLevelUtility.GetExperienceForLevel(currentLevel + 1);

            var currentRelativeXPGain = currentXP - previousLevelXP;
            var xpTarget = thisLevelXP - previousLevelXP;

            // Example: if level 3 starts at 100 XP and level 4 at 200, then 150 XP gives (150 -
            // 100) / (200 - 100) = 0.5. Clamp01 keeps the result within 0 to 1.
            return Mathf.Clamp01(currentRelativeXPGain / xpTarget);
        }

        public static float GetMovementProgress(this ICommanderState state)
        {
            // Only whole moves count: 7.6 moves left out of 10 gives 7 / 10 = 0.7.
            return Mathf.Clamp01(Mathf.Floor(state.MovesLeft) / state.Stats.Movement.GetValue());
        }

        public static bool GetIsEmpty(this ICommanderState state)
        {
            return state.Stats.Offense.GetValue() == 0 && state.Stats.Defense.GetValue() == 0;
        }

        public static bool IsStoredInBuilding(this ICommanderState state)
        {
            // A value of -1 means the commander is not stored in any building.
            return state.StoredBuildingId != -1;
        }

        public static bool HasUnspentSkillPoints(this ICommanderState state)
        {
            return state.UnspentSkillPoints > 0;
        }

        public static bool HasParentMapEntity(this ICommanderState state)
        {
            // A negative id means the commander has no parent entity.
            return state.ParentMapEntityId >= 0;
        }

        public static int GetNumTroopSlots(this ICommanderState commander)
        {
            // A living commander gets its Command stat. Otherwise the result is the level of its
            // first ProvideSupport skill, or 0 if it has none.
            if (commander.IsAlive)
                return commander.Stats.Command.GetValue();

            foreach (var skill in commander.Skills)
            {
                if (skill.Skill == SkillTypes.ProvideSupport)
                    return skill.Level;
            }
            return 0;
        }
    }
}
