namespace Fennelia.Networking
{
    /// <summary>
    /// A connected player as the game sees it.
    /// </summary>
    public interface IPlayer
    {
        int ClientID { get; }

        string Name { get; }

        /// <summary>Flags of the add-ons the player owns.</summary>
        int Addons { get; }
    }
}
