/*
 * One skill level: its level number and the bacteria definitions it lists.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillLevelDefinition
    {
        int Level { get; }
        IList<SkillBacteriaDefinition> Bacterias { get; }
    }
}
