/*
 * Skill pools by ushort id, and every pool that contains a given skill type.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillPoolManifest
    {
        ISkillPoolDefinition GetDefinition(ushort Id);
        IEnumerable<ISkillPoolDefinition> GetPoolsContaining(SkillTypes skillType);
    }
}
