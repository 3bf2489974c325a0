/*
 * Manifest skill pool. It lists the skills not yet obtained at a commander level, shaped by
 * exclusivity, optional level intervals and a caller's ban predicate, and it answers
 * upgradability, exclusivity and membership for each skill type.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Utilities;

#nullable enable

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillPoolDefinition : IManifestableObject
    {
        List<SkillReference> GetAvailableNonObtainedSkills(List<SkillReference> obtainedSkills, int commanderLevel, bool exclusive, bool ignoreLevelIntervals, System.Func<SkillTypes, bool> isBanned);
        bool IsUpgradable(SkillTypes skill, int commanderLevel, bool ignoreLevelIntervals);
        bool IsExclusive(SkillTypes skill);
        bool Contains(SkillTypes skill);
    }
}
