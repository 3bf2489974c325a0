namespace Fennelia.Networking
{
    /// <summary>
    /// The players of the game as the server sees them.
    /// </summary>
    public interface IServerPlayerManager : IPlayerManager
    {
    }
}
