/*
 * Bundles a commander with a list of skill references as plain public fields.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class LevelUpContext
    {
        public ICommanderState             Commander;
        public IList<SkillReference>       SkillReferences;
    }
}
