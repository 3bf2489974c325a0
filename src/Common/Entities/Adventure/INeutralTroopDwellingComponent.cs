namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A neutral dwelling whose hireable troops are picked in the editor rather than taken from an income generator.
    /// </summary>
    public interface INeutralTroopDwellingComponent : IMapEntityComponent
    {
    }
}
