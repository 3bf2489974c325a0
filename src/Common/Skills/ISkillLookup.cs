/*
 * Skill queries used in play: definitions by reference or by type, bacterias for a reference,
 * details worked out against commander stats, maximum level and existence checks.
 * GetChoosableSkills builds choices from the team, the commander and a seed, with
 * ignoreSkillInterval defaulting to false. GetRandom picks a reference from a seed and a variant,
 * and GetPoolsContaining lists the pools that hold a type.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;

#nullable enable

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillLookup
    {
        IEnumerable<ISkillDefinition> AllSkills { get; }
        IList<SkillBacteriaDefinition> GetBacteriasForSkill(SkillReference skillRef);
        List<SkillReference> GetChoosableSkills(ICommonTeamFacade teamFacade, ICommanderState commander, int instanceRandomSeed, bool ignoreSkillInterval = false);
        ISkillDefinition GetDefinition(SkillReference skillReference);

        ISkillDefinition GetDefinition(SkillTypes skillType);

        SkillDetails GetDetails(SkillReference skillReference, ICommanderStats commanderStats);
        int GetMaxLevel(SkillTypes skill);
        bool Exists(SkillTypes skillTypes);
        SkillReference GetRandom(int skillRewardRandomSeed, SkillVariant skillRewardVariant);
        IEnumerable<ISkillPoolDefinition> GetPoolsContaining(SkillTypes skillType);
    }
}
