namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// The server side of a map entity; it adds nothing to the shared entity.
    /// </summary>
    public interface IServerMapEntity : IMapEntity
    {
    }
}
