/*
 * Maps the five magic-school skill types to the essence type of the same name.
 */
namespace SongsOfConquest.Common.Gamestate.Commander
{
    public static class SkillTypeExtensions
    {
        public static EssenceType GetEssenceTypeFromSkillType(this SongsOfConquest.SkillTypes skillType)
        {
            switch (skillType)
            {
                case SongsOfConquest.SkillTypes.Chaos:
                    return EssenceType.Chaos;
                case SongsOfConquest.SkillTypes.Order:
                    return EssenceType.Order;
                case SongsOfConquest.SkillTypes.Destruction:
                    return EssenceType.Destruction;
                case SongsOfConquest.SkillTypes.Creation:
                    return EssenceType.Creation;
                case SongsOfConquest.SkillTypes.Arcana:
                    return EssenceType.Arcana;
                // Any other skill type has no essence counterpart and throws
                // ArgumentOutOfRangeException, so callers must pass one of the five mapped values.
                default: throw new System.ArgumentOutOfRangeException($"Skill {skillType} does not match any essence type?");
            }
        }
    }
}
