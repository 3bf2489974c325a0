/*
 * Held skill references, plus a level lookup by skill type.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillCollection
    {
        IList<SkillReference> All { get; }
        int GetLevel(SkillTypes skillType);
    }
}
