/*
 * Skill kinds; Class is an alias of Power, and both equal one.
 */
namespace SongsOfConquest.Common.Skills
{
    public enum SkillVariant
    {
        Normal = 0,
        Power = 1,
        Class = Power,
    }
}
