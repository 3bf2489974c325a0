namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Stands in for a component type that is no longer used, so old maps that still list it load.
    /// </summary>
    public interface IDeprecatedComponent : IMapEntityComponent
    {
    }
}
