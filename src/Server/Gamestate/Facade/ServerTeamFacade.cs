/*
 * Manages teams on the server on top of the common team facade. It creates teams through the
 * adventure state factory and adds them to the state. It also rebuilds partnerships from a map of
 * team ids, removes empty teams, answers master-client checks and lists the clients playing a
 * team.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common;
using Fennelia.Utilities.Criteria;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public class ServerTeamFacade : CommonTeamFacade, IServerTeamFacade
    {
		#region Private Variables
		private IAdventureStateFactory _adventureStateFactory;
        private IServerTeamManager _serverTeamManager;
		#endregion

		#region Constructor
		public ServerTeamFacade(IAdventureState adventureState, IServerTeamManager serverTeamManager, IServerPlayerManager serverPlayerManager, IAdventureStateFactory adventureStateFactory,
			IAdventureTurnManager adventureTurnManager, IGameCriteriaVariableManager gameCriteriaVariableManager) 
			: base(adventureState, serverTeamManager, serverPlayerManager, adventureTurnManager, gameCriteriaVariableManager)
		{
			// Only the factory is null-checked here. A null factory throws at construction.
			_adventureStateFactory = adventureStateFactory ?? throw new ArgumentNullException("adventureStateFactory");
            _serverTeamManager = serverTeamManager;
		}
		#endregion

		#region Methods
		public ITeamState Create(int id, int colorIndex, int factionIndex, string name, ITeamResourcesState startingResources, int commanderPopulationCap)
		{
			ITeamState team = _adventureStateFactory.CreateTeam(id, colorIndex, factionIndex, name, startingResources, commanderPopulationCap);
			// The factory only builds the team, and adding it here is what puts it into the
			// adventure state.
			_adventureState.Teams.Add(team);
			return team;
		}

		public void AddPartnershipStates(Dictionary<int, List<int>> partnershipInformation)
		{
			// Existing partnerships are cleared first, so each call replaces them all. Entries
			// with empty lists are skipped, so {1:[2], 3:[]} yields one partnership, for team 1.
			_adventureState.ClearPartnerships();
			foreach (KeyValuePair<int, List<int>> partnership in partnershipInformation)
			{
				if (partnership.Value.Count > 0)
				{
					_adventureState.AddPartnership(new PartnershipState(partnership.Key, partnership.Value.ToArray()));
				}
			}
		}

        public void PurgeEmptyTeams()
        {
            _serverTeamManager.RemoveAllEmpty();
        }

        public bool IsMasterClient(int clientId)
        {
            return _serverTeamManager.IsMasterClient(clientId);
        }
        #endregion

        public IEnumerable<int> GetClientsInTeam(int teamId)
        {
            // A network team is played by at most one client.
            int clientId = GetClientForTeam(teamId);
            // A negative client id means no client, which gives an empty sequence.
            return clientId >= 0 ? new[] { clientId } : Array.Empty<int>();
        }
    }
}
