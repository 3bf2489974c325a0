namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A hostile encounter whose troops are rolled when it is spawned; the identifier lets spawn commands find it.
    /// </summary>
    public interface IIsRandomHostileComponent : IMapEntityComponent, IIdentifiableMapEntityComponent, ISpawnableComponent
    {
    }
}
