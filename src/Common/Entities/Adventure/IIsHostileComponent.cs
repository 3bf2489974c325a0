namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A hostile encounter placed on the map; the identifier lets spawn commands bring it into play.
    /// </summary>
    public interface IIsHostileComponent : IMapEntityComponent, IIdentifiableMapEntityComponent, ISpawnableComponent
    {
    }
}
