using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// A calculation used only by the battle AI that can be kept in the battle pool.
    /// </summary>
    public interface IPoolableBattleUtilityCalculation : IPoolableUtilityCalculation
    {
    }
}
