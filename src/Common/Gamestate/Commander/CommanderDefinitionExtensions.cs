/*
 * Helpers that read an ICommanderDefinition either from its normal stats and skills or, when
 * useBattleOnlyStats is true, from its battle-only ones. GetTooltip builds a localized title and
 * body from that data, while HasSkill and GetLevelOfSkill scan the chosen skill array for one
 * skill type.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using System.Linq;

namespace SongsOfConquest.Common.Gamestate.Commander
{
    public static class CommanderDefinitionExtensions
    {
        public static TooltipDescription GetTooltip(
            this ICommanderDefinition definition,
            ILocalizationHandler lh,
            bool useBattleOnlyStats = false
        )
        {
            // Determine which stats to use
            var commanderStats = useBattleOnlyStats
                ? definition.BattleOnlyStats
                : definition.Stats;

            // Skills follow the same flag as the stats, so the tooltip never mixes battle-only
            // stats with normal skills.
            var skills = useBattleOnlyStats
                ? definition.BattleOnlySkills
                : definition.Skills;

            var title = definition.UniqueName.Localize(lh);
            var description = new System.Text.StringBuilder();

            description.AppendLine(definition.DescriptionKey.Localize(lh));

            // Blank line separating the description text from the stat lines below it.
            description.AppendLine("");

            description.AppendLine(TooltipDescription.FormatStatistic("Commanders/Tooltip/Offense".Localize(lh), commanderStats.Offense));
            description.AppendLine(TooltipDescription.FormatStatistic("Commanders/Tooltip/Defense".Localize(lh), commanderStats.Defense));

            // The skills heading is left out entirely when there are no skills. Each skill name is
            // localized with its level passed as an argument.
            if (skills.Length > 0)
            {
                description.AppendLine(TooltipDescription.FormatArray("Commanders/Tooltip/Skills".Localize(lh), skills.Select(x => SkillReferenceUtility.GetLocalizationNameKey(x).Localize(lh, x.Level)).ToArray()));
            }

            // TrimEnd strips the newline left by the last AppendLine, so the tooltip body does not
            // end on an empty line.
            return new TooltipDescription(title, description.ToString().TrimEnd(new[]{'\r', '\n'}), definition.FactionIndex);
        }
        
        public static bool HasSkill(this ICommanderDefinition definition, SkillTypes skillType, bool useBattleOnlyStats = false)
        {
            var skills = useBattleOnlyStats
                ? definition.BattleOnlySkills
                : definition.Skills;

            for (int i = 0; i < skills.Length; ++i)
            {
                if (skills[i].Skill == skillType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the level of the first matching entry, or 0 when the skill is absent from the
        /// chosen array.
        /// </summary>
        public static int GetLevelOfSkill(this ICommanderDefinition definition, SkillTypes skillType, bool useBattleOnlyStats = false)
        {
            var skills = useBattleOnlyStats
                ? definition.BattleOnlySkills
                : definition.Skills;

            for (int i = 0; i < skills.Length; ++i)
            {
                if (skills[i].Skill == skillType)
                    return skills[i].Level;
            }
            return 0;
        }
    }
}
