namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Marker for a component's per-entity data: the part of a component that a map may override
    /// and that is serialized with the map entity and its state.
    /// </summary>
    public interface IMapEntityComponentOverridableData
    {
    }
}
