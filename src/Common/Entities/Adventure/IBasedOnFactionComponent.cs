namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Replaces the entity by the variant of the faction chosen for it when the map starts.
    /// </summary>
    public interface IBasedOnFactionComponent : IMapEntityComponent
    {
    }
}
