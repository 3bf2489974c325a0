using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// Read access to the network team slots of the current game.
    /// </summary>
    public interface ITeamManager
    {
        /// <summary>Raised after any team slot changed.</summary>
        Action OnChanged { get; set; }

        ITeam[] All { get; }

        /// <summary>The team with the id, or null.</summary>
        ITeam Get(int teamId);

        bool IsPlayerInTeam(int clientId, int teamId);
    }
}
