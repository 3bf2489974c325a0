namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Attaches to the entity the bacterias listed for its current building level.
    /// </summary>
    public interface IBacteriasPerLevelComponent : IMapEntityComponent
    {
    }
}
