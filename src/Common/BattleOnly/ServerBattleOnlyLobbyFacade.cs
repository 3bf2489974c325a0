/*
 * Server-side lobby facade. On top of the common base, it changes team membership through the
 * server team manager, sets the player limit and map selection, and looks up troops across every
 * team in the lobby state.
 */
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Troop;
using Fennelia.Networking;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
	public class ServerBattleOnlyLobbyFacade : CommonBattleOnlyLobbyFacade, IServerBattleOnlyLobbyFacade
	{
		#region LifeCycle

		[Inject]
		public ServerBattleOnlyLobbyFacade(IBattleOnlyLobbyState state, IJsonSerializer jsonSerializer, IGame game, 
			IServerCommandsBattleOnlyLobbyFacade commandsFacade) :
			base(state, jsonSerializer, game, commandsFacade)
		{
			Commands = commandsFacade;
		}

		#endregion LifeCycle

		public override int LocalClientId => NetworkPlayerManager.LocalPlayer.ClientID;
		public new IServerTeamManager  NetworkTeamManager   => _game.server.Teams;
		public new IServerCommandsBattleOnlyLobbyFacade Commands { get; }

		public void JoinTeam(int teamId, int clientId, string name)
		{
			NetworkTeamManager.SetName(teamId, name);
			NetworkTeamManager.ForceJoin(clientId, teamId);
			NetworkTeamManager.SetComputerControlled(teamId, false);
		}
		
		public void LeaveTeam(int teamId, int clientID)
		{
			// The client leaves before the team is cleared. KickTeam, by contrast, only removes
			// the client and leaves the team data in place.
			NetworkTeamManager.ForceLeave(clientID, teamId);
			NetworkTeamManager.ClearTeam(teamId);
		}
		
		public void KickTeam(int teamId)
		{
			NetworkTeamManager.ForceLeave(GetClientForTeam(teamId), teamId);
		}

		public void SetMaxPlayers(int maxPlayers)
		{
			_game.properties.maxPlayers = maxPlayers;
		}

		public void SetMapSelection(BattleOnlyMapSelection mapSelection)
		{
			_state.MapSelection = mapSelection;
		}
		
		public ITroopState GetTroop(int placementTroopId)
		{
			// Searches the troops of every team. It returns null when no troop has the id and
			// throws InvalidOperationException when more than one does, because SingleOrDefault
			// needs ids to be unique across teams.
			return _state.Teams.SelectMany(x => x.Troops).SingleOrDefault(x => x.Id == placementTroopId);
		}
		
		ICommonCommandsBattleOnlyLobbyFacade ICommonBattleOnlyLobbyFacade.Commands => Commands;
	}
}
