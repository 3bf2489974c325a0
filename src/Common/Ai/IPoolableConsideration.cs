using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// A consideration shared by the adventure and the battle AI that can be kept in the AI pools
    /// and reused once reset.
    /// </summary>
    public interface IPoolableConsideration : IGenericAutoPoolable, IAiConsideration
    {
    }
}
