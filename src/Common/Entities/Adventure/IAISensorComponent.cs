namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Marks an entity the AI keeps track of; its data records the round it was created in.
    /// </summary>
    public interface IAISensorComponent : IMapEntityComponent
    {
    }
}
