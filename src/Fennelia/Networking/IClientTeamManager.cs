using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    /// <summary>
    /// A client's view of the network team slots, and its way to take one.
    /// </summary>
    public interface IClientTeamManager : ITeamManager
    {
        /// <summary>Every team the client plays.</summary>
        ITeam[] GetAllForPlayer(int clientId);

        /// <summary>Asks to play the team; completes with the outcome.</summary>
        Async<ResponseCodes> Join(int teamId);

        /// <summary>Asks to play a team that may be protected by a password (empty for none).</summary>
        Async<ResponseCodes> Join(int teamId, string password);
    }
}
