/*
 * Loaded skill definitions as an array, with lookup by ushort id, per-level definition, maximum
 * level and existence.
 */
namespace SongsOfConquest.Common.Skills
{
    public interface ISkillManifest
    {
        ISkillDefinition[] All { get; }
        ISkillDefinition GetDefinition(ushort Id);
        ISkillLevelDefinition GetDefinitionForLevel(SkillTypes skill, int level);
        int GetMaxLevel(SkillTypes skill);
        bool Exists(SkillTypes type);
    }
}
