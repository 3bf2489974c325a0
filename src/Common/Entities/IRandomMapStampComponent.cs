namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// A stamp the random map generator places, with the settings it was placed with.
    /// </summary>
    public interface IRandomMapStampComponent : IMapEntityComponent
    {
    }
}
