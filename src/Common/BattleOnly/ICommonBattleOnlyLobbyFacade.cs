/*
 * Declares lobby operations shared by client and server in battle-only mode. It covers team
 * states, which network client holds a team, client ids and names, the chosen map and its loaded
 * MapFormat, and unique id generation. Serialize produces the lobby as a JSON string, and
 * Deserialize takes such a string back in.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface ICommonBattleOnlyLobbyFacade
	{
		List<IBattleOnlyLobbyTeamState> AllTeams { get; }

		bool IsHosting { get; }

		int LocalClientId { get; }

		ITeam GetNetworkTeam(int teamId);

		bool IsClientInTeam(int teamId, int clientId);

		int GetClientForTeam(int teamId);

		bool HasClient(int teamId);

		int[] GetAllClients();

		string GetClientName(int clientId);

		string Serialize();

		void Deserialize(string json);

		ITeamManager NetworkTeamManager { get; }

		IClientPlayerManager NetworkPlayerManager { get; }

		ICommonCommandsBattleOnlyLobbyFacade Commands { get; }

		IBattleOnlyLobbyTeamState GetTeamState(int teamId);

		BattleOnlyMapSelection GetMapSelection();

		MapFormat LoadMap();

		int GenerateUniqueId();
	}
}
