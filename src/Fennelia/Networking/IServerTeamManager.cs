namespace Fennelia.Networking
{
    /// <summary>
    /// The server's authority over the network team slots.
    /// </summary>
    public interface IServerTeamManager : ITeamManager
    {
        /// <summary>Puts the client in the team, taking the slot from any previous client.</summary>
        void ForceJoin(int clientId, int teamId);

        /// <summary>Takes the team from the client; nothing happens if another client plays it.</summary>
        void ForceLeave(int clientId, int teamId);

        /// <summary>Frees the slot: no client and no computer control.</summary>
        void ClearTeam(int teamId);

        void SetComputerControlled(int teamId, bool isComputerControlled);

        void SetName(int teamId, string name);

        void SetColor(int teamId, int color);

        /// <summary>True for the client that hosts the game.</summary>
        bool IsMasterClient(int clientId);

        /// <summary>Removes every slot that has neither a client nor computer control.</summary>
        void RemoveAllEmpty();

        /// <summary>Removes the slot of this team, whoever plays it.</summary>
        void Remove(int teamId);
    }
}
