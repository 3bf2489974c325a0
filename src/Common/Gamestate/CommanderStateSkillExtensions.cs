/*
 * Extension methods that tell whether a commander holds a skill and at what level, with 0 meaning
 * the skill is absent.
 */
using SongsOfConquest.Common.Artifacts;
using System.Linq;

namespace SongsOfConquest.Common.Gamestate
{
    public static class CommanderStateSkillExtensions
    {
        public static bool GetHasSkill(this ICommanderState state, SkillTypes skillType)
        {
            return state.Skills.Any(x => x.Skill == skillType);
        }

        public static int GetLevelOfSkill(this ICommanderState state, SkillTypes skillType)
        {
            // Checks for the skill before calling First so a missing skill yields 0 rather than an
            // exception; if Skills holds duplicate entries for one skill, only the first entry's
            // level counts.
            return state.GetHasSkill(skillType) ? state.Skills.First(x => x.Skill == skillType).Level : 0;
        }
    }
}
