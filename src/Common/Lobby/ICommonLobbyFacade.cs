/*
 * Declares the lobby view both sides share. It covers state type, handshake state and handshaking
 * client, the chosen map with its provider data, starting locations and settings, and the lobby
 * team states with their client links. The lobby can be turned into a string through Serialize and
 * restored through Deserialize. The network team and player managers and the command facade are
 * exposed as well.
 */
using Zenject;
namespace SongsOfConquest.Common.Lobby
{
	using System.Collections.Generic;
	using Fennelia.Networking;
	using Newtonsoft.Json;
	using SongsOfConquest.Common.Entities;
	using SongsOfConquest.Common.Gamestate.Global;
	using static SongsOfConquest.Common.Map.MapFormat;
	using SongsOfConquest.Server.Adventure.Map.Provider;
	using SongsOfConquest.Common.Map;
	using CommanderStats = SongsOfConquest.Common.Gamestate.Commander.CommanderStats;

	public interface ICommonLobbyFacade
	{
		LobbyStateType StateType { get; }
		/// <summary>
		/// A settable Action property, so assigning it replaces any handler already set.
		/// </summary>
		System.Action OnTeamsChanged { get; set; }
		bool IsHosting { get; }
		int LocalClientId { get; }
		bool LocalIsReady { get; }
		LobbyHandshakeState HandshakeState { get; set; }

		AdventureMapMetadata CurrentMap { get; set; }
		List<MiniMapPreviewStartingLocation> StartingLocations { get; set; }
		MapSettings MapSettings { get; set; }
		MapProviderData CurrentMapProviderData { get;set; }
		
		ILobbyTeamState[] AllTeams { get; }
		ILobbyTeamState GetTeamState(int teamId);
		ITeam GetNetworkTeam(int teamId);
		ILobbyTeamState[] GetForClient(int clientId);
		bool IsClientInTeam(int teamId, int clientId);
		int GetClientForTeam(int teamId);
		bool HasClient(int teamId);
		int[] GetAllClients();
		string GetClientName(int clientId);

		string Serialize();
		void Deserialize(string json);
		ITeamManager NetworkTeamManager { get; }
		IClientPlayerManager NetworkPlayerManager { get; }
		/// <summary>
		/// The explicit public modifier changes nothing, because interface members are public by
		/// default.
		/// </summary>
		public ICommonCommandsLobbyFacade Commands { get; }
		int HandshakingClient { get; set; }
		List<int> GetAllTeamColors();
		bool HasSingleHumanPlayerTeamSlot();
	}
}
