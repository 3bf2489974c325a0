namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A town whose faction is chosen when the map starts, turning it into that faction's town.
    /// </summary>
    public interface IAgnosticTownComponent : IMapEntityComponent
    {
    }
}
