/*
 * Client-side team facade that works out which teams belong to the local player. A team counts as
 * local when the base GetContainsClient finds the local player's ClientID on it, and GetIsLocal
 * returns false when there is no local player. LocalTeamInControl prefers a local team among the
 * current teams. Failing that, it takes the first local team from the client team manager that
 * also exists in state. LocalTeamInControlId reports -1 when there is none.
 */
using Fennelia.Networking;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using System;
using System.Linq;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientTeamFacade : CommonTeamFacade, IClientTeamFacade
    {
        private IClientTeamManager _clientTeamManager;
        private IPlayerManager _playerManager;
        
        public ClientTeamFacade
            (IAdventureState adventureState,
            IClientTeamManager clientTeamManager, 
            IPlayerManager playerManager, 
            IAdventureTurnManager turnManager,
            IGameCriteriaVariableManager gameCriteriaVariableManager) :
            base(adventureState,
                clientTeamManager, 
                playerManager, 
                turnManager,
                gameCriteriaVariableManager)
        {
            _clientTeamManager = clientTeamManager ?? throw new ArgumentNullException(nameof(clientTeamManager));
            _playerManager = playerManager ?? throw new ArgumentNullException(nameof(playerManager));
        }

        /// <summary>
        /// True when any team in CurrentTeams is local.
        /// </summary>
        public bool IsCurrentLocal => CurrentTeams.Any(x => GetIsLocal(x.Id));
        public ITeamState LocalTeamInControl
        {
            get
            {
                var localTeams = IsCurrentLocal
                    ? CurrentTeams.First(x => GetIsLocal(x.Id))
                    : null;
                
                if (localTeams == null)
                {
                    // Used only when no current team is local. Manager entries whose team is
                    // missing from state are skipped.
                    foreach (var team in _clientTeamManager.All)
                    {
                        if (GetIsLocal(team.TeamID) && Get(team.TeamID) != null)
                        {
                            localTeams = Get(team.TeamID);
                            break;
                        }
                    }
                }

                return localTeams;
            }
        }

        public int LocalTeamInControlId => LocalTeamInControl?.Id ?? -1;
        
        /// <summary>
        /// Counts the client team manager's entries, not the teams held in state.
        /// </summary>
        public int LocalTeamCount => _clientTeamManager.All.Count(x => GetIsLocal(x.TeamID));

        public bool GetIsLocal(int id)
        {
            return _playerManager.LocalPlayer != null
                   && GetContainsClient(id, _playerManager.LocalPlayer.ClientID);
        }

        public bool GetIsLocalAndHuman(int id)
        {
            // Local and not AI-controlled. Get(id) is used directly, so the team must exist in
            // state.
            return GetIsLocal(id) && Get(id).AiMode == AiMode.Off;
        }

        public bool GetIsRemoteOrAI(int id)
        {
            // Exact negation of GetIsLocalAndHuman for the same id.
            return !GetIsLocal(id) || Get(id).AiMode != AiMode.Off;
        }

        public void Join(int id)
        {
            _clientTeamManager.Join(id, "");
        }
    }
}
