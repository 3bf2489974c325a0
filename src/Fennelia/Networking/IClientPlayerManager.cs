namespace Fennelia.Networking
{
    /// <summary>
    /// The players of the game as a client sees them.
    /// </summary>
    public interface IClientPlayerManager : IPlayerManager
    {
    }
}
