/*
 * Records a skill added, given as a skill reference and unit string.
 */
namespace Analytics
{
    using SongsOfConquest.Common.Skills;

    public interface IWielderLevelUpEvents
    {
        void RegisterAddSkill(SkillReference skill, string unit);
    }
}
