using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    /// <summary>
    /// Server-side team creation and management.
    /// </summary>
    public interface IServerTeamFacade : ICommonTeamFacade
    {
        ITeamState Create(int id, int colorIndex, int factionIndex, string name, ITeamResourcesState startingResources, int commanderPopulationCap);
        void AddPartnershipStates(Dictionary<int, List<int>> partnershipInformation);
        /// <summary>
        /// Removes teams that have nothing left in them. Run it after teams have been filled, or
        /// new teams may be lost.
        /// </summary>
        void PurgeEmptyTeams();
        /// <summary>
        /// Tells whether the given client is the master client.
        /// </summary>
        bool IsMasterClient(int clientId);
        /// <summary>
        /// Ids of the clients playing the team; empty when no client plays it.
        /// </summary>
        IEnumerable<int> GetClientsInTeam(int teamId);
    }
}
