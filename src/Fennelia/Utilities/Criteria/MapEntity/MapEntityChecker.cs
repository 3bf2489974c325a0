/*
 * Map entity criteria checker given the current entity id, with Specific or Current scope and
 * level or health questions.
 */
namespace Fennelia.Utilities.Criteria.MapEntity
{
    /// <summary>
    /// Map entity check method interface.
    /// </summary>
    public interface IChecker
    {
        bool Check(Criteria criteria, int currentMapEntityId, out string formula);
    }

    public enum Scopes
    {
        Specific = 0,
        Current = 1
    }

    public enum Questions
    {
        Level = 0,
        Health = 1
    }
}
