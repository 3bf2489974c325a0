using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// A consideration of the battle AI that can be kept in the battle pool and reused once reset.
    /// </summary>
    public interface IPoolableBattleConsideration : IGenericAutoPoolable, IAiConsideration
    {
    }
}
