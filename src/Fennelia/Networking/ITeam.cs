namespace Fennelia.Networking
{
    /// <summary>
    /// A network team slot: which client (if any) plays it, and its shared name and colour.
    /// </summary>
    public interface ITeam
    {
        int TeamID { get; }

        string Name { get; }

        /// <summary>Colour index of the team.</summary>
        int Color { get; }

        bool IsComputerControlled { get; }

        /// <summary>The controlling client's id, or -1 when no client plays the team.</summary>
        int Client { get; }

        bool HasClient { get; }

        bool ControlledByClient(int clientId);
    }
}
