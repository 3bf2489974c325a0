/*
 * Extends the common lobby facade for the client, adding the locally controlled team id. Its
 * client-typed NetworkTeamManager and Commands hide the base members of the same name.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IClientBattleOnlyLobbyFacade : ICommonBattleOnlyLobbyFacade
	{
		IClientTeamManager NetworkTeamManager { get; }

		IClientCommandsBattleOnlyLobbyFacade Commands { get; }

		int LocalTeamIdInControl { get; }
	}
}
