/*
 * Global criteria checker returning a result and a formula string; Questions lists global values
 * to ask.
 */
namespace Fennelia.Utilities.Criteria.Global
{
    /// <summary>
    /// Global check method interface.
    /// </summary>
    public interface IChecker
    {
        bool Check(Criteria criteria, out string formula);
    }

    public enum Questions
    {
        Round,
        AliveTeamCount,
        SecondsPassed,
        RandomValue
    }
}
