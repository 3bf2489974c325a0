/*
 * Server lobby facade that redeclares NetworkTeamManager and Commands with server types, hiding
 * the base members. It adds direct team join, leave and kick calls and a player limit setter.
 */
namespace SongsOfConquest.Common.Lobby
{
	using Fennelia.Networking;
	using SongsOfConquest.Server.Lobby;
	using Zenject;
	public interface IServerLobbyFacade : ICommonLobbyFacade
	{
		IServerTeamManager NetworkTeamManager { get; }
		IServerCommandsLobbyFacade Commands { get; }

		void JoinTeam(int teamId, int clientId, string name);
		void LeaveTeam(int teamId, int clientID);
		void KickTeam(int teamId);
		void SetMaxPlayers(int maxPlayers);
	}
}
