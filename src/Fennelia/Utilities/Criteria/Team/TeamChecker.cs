/*
 * Team criteria checker given the current team id, returning a formula string; Scopes picks which
 * teams are covered, Questions what is asked.
 */
namespace Fennelia.Utilities.Criteria.Team
{
    /// <summary>
    /// Team check method interface.
    /// </summary>
    public interface IChecker
    {
        bool Check(Criteria criteria, int currentTeamId, out string formula);
    }

    public enum Scopes
    {
        Specific = 0,
        Current = 1,
        Any = 2,
        CurrentAndPartners = 3,
        AnyPartner = 4,
        AnyEnemy = 5
    }

    public enum Questions
    {
        CurrentGoldCount = 0,
        CurrentWoodCount = 1,
        CurrentStoneCount = 2,
        CurrentGlimmerweaveCount = 3,
        CurrentAncientAmberCount = 4,
        CurrentCelestialOreCount = 5,
        /// <summary>
        /// Values sit in explicit bands, so adding a member doesn't renumber others.
        /// </summary>
        CurrentWielderCount = 100,
        IsAlive = 101,
        BeaconCount = 150,
        EquippedArtifactCount = 200,
        ArtifactCount = 201,
        SkillCount = 300,
        Faction = 350,
        Partnership = 351,
        GameCriteriaVariable = 400
    }
}
