/*
 * Wielder criteria checker given the current wielder id; Questions start at 6, and
 * GameCriteriaVariable is 400 as for teams.
 */
namespace Fennelia.Utilities.Criteria.Wielder
{
    /// <summary>
    /// Wielder check method interface.
    /// </summary>
    public interface IChecker
    {
        bool Check(Criteria criteria, int currentWielderId, out string formula);
    }

    public enum Scopes
    {
        Specific = 0,
        Current = 1
    }

    public enum Questions
    {
        WielderArmyValue = 6,
        EquippedArtifactCount = 7,
        SkillCount = 8,
        Level = 9,
        GameCriteriaVariable = 400
    }
}
