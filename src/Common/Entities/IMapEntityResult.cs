namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Marker for the outcome of an interaction with a map entity, sent back to the component
    /// that handles it.
    /// </summary>
    public interface IMapEntityResult
    {
    }
}
