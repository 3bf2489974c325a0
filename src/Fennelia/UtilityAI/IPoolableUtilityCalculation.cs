using SongsOfConquest.Common.Ai;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// A calculation that can be kept in the AI pools and reused once reset.
    /// </summary>
    public interface IPoolableUtilityCalculation : IGenericAutoPoolable
    {
    }
}
