/*
 * Holds the lobby's data: state type, team list, map metadata, settings and provider data, loaded
 * save metadata, starting locations and handshake fields.
 */
namespace SongsOfConquest.Common.Lobby
{
	using System.Collections.Generic;
	using Fennelia.Networking;
	using SongsOfConquest.Common.Ai;
	using static SongsOfConquest.Common.Map.MapFormat;
	using SongsOfConquest.Server.Adventure.Map.Provider;
	using SongsOfConquest.Common.Map;
	using SongsOfConquest.Common.Gamestate.Global;

	public interface ILobbyState
	{
		LobbyStateType Type { get; set; }
		/// <summary>
		/// Teams has no setter, but as a List its contents can still be added to or removed by
		/// anyone holding the reference.
		/// </summary>
		List<ILobbyTeamState> Teams { get; }
		AdventureMapMetadata CurrentMap { get; set; }
		MapSettings MapSettings { get; set; }
		MapProviderData CurrentMapProviderData { get; set; }
		SaveGameMetadata LoadedMetaData { get; set; }
		List<MiniMapPreviewStartingLocation> StartingLocations { get; set; }
		LobbyHandshakeState HandshakeState { get; set; }
		int HandshakingClient { get; set; }
	}
}
