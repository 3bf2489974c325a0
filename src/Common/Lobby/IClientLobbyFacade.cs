/*
 * Client lobby facade that adds the locally controlled team id and redeclares NetworkTeamManager
 * and Commands with client-specific types. These hide the same-named ICommonLobbyFacade members.
 */
namespace SongsOfConquest.Common.Lobby
{
	using Fennelia.Networking;
	using SongsOfConquest.Client.Lobby;
	public interface IClientLobbyFacade : ICommonLobbyFacade
	{
		IClientTeamManager NetworkTeamManager { get; }
		IClientCommandsLobbyFacade Commands { get; }
		int LocalTeamIdInControl { get; }
	}
}
