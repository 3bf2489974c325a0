using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// A calculation used only by the adventure AI that can be kept in the adventure pool.
    /// </summary>
    public interface IPoolableAdventureUtilityCalculation : IPoolableUtilityCalculation
    {
    }
}
