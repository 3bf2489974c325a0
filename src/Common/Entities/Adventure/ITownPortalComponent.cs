namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Marks a town portal; it carries no data of its own.
    /// </summary>
    public interface ITownPortalComponent : IMapEntityComponent
    {
    }
}
