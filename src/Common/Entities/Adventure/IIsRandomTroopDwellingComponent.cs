namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A troop dwelling whose faction and troop are rolled when the map starts.
    /// </summary>
    public interface IIsRandomTroopDwellingComponent : IMapEntityComponent
    {
    }
}
