namespace Fennelia.Networking
{
    /// <summary>
    /// Gives access to the game session this process currently takes part in.
    /// </summary>
    public interface ILavaNetManager
    {
        /// <summary>The current game, or null outside a game.</summary>
        IGame currentGame { get; }
    }
}
