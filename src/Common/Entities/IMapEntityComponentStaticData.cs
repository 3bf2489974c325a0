namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Marker for a component's static data: created once from the blueprint and shared by every
    /// entity built from it, never overridden per entity.
    /// </summary>
    public interface IMapEntityComponentStaticData
    {
    }
}
