namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// An editor placeholder mine, replaced on the server by one concrete mine chosen from the enabled resources.
    /// </summary>
    public interface IRandomMineComponent : IMapEntityComponent
    {
    }
}
