namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A resource pickup whose resource and amount are rolled when the map starts.
    /// </summary>
    public interface IIsRandomResourcePickupComponent : IMapEntityComponent
    {
    }
}
