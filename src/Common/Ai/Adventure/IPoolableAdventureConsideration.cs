using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// A consideration of the adventure AI that can be kept in the adventure pool and reused once
    /// reset.
    /// </summary>
    public interface IPoolableAdventureConsideration : IGenericAutoPoolable, IAiConsideration
    {
    }
}
