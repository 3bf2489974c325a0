/*
 * Extends the common lobby facade for the server, with server-typed team manager and commands that
 * hide the base members. It adds team membership changes by client id, kicking, the player limit,
 * map selection, and troop lookup by placement id.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IServerBattleOnlyLobbyFacade : ICommonBattleOnlyLobbyFacade
	{
		IServerTeamManager NetworkTeamManager { get; }

		IServerCommandsBattleOnlyLobbyFacade Commands { get; }

		void JoinTeam(int teamId, int clientId, string name);

		void LeaveTeam(int teamId, int clientID);

		void KickTeam(int teamId);

		void SetMaxPlayers(int maxPlayers);

		void SetMapSelection(BattleOnlyMapSelection mapSelection);

		ITroopState GetTroop(int placementTroopId);
	}
}
