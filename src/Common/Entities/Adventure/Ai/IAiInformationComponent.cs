namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
    /// <summary>
    /// Information for the AI about the entity, kept in its overridable data.
    /// </summary>
    public interface IAiInformationComponent : IMapEntityComponent
    {
    }
}
