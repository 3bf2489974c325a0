namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The gate in a town's walls: only commanders whose team is in partnership with the owning team pass through it.
    /// </summary>
    public interface ITownWallGateComponent : IMapEntityComponent
    {
    }
}
