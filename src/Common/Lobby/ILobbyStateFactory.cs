/*
 * Builds a LobbyState asynchronously in one of two ways. One overload takes a nullable preset map
 * (the ? makes the MapProviderData struct nullable) and an optional progress callback. The other
 * takes save metadata plus a saved AdventureState.
 */
namespace SongsOfConquest.Common.Lobby
{
	using System;
	using Fennelia.Networking;
	using SongsOfConquest.Common.Gamestate.Global;
	using SongsOfConquest.Common.Utilities;
	using SongsOfConquest.Server.Adventure.Map.Provider;
	using Fennelia.Utilities;

	public interface ILobbyStateFactory
	{
		Async<LobbyState> Create(IGame game, MapProviderData? presetMap, Action<OnProgressPayload> onProgress = null);
		Async<LobbyState> Create(IGame game, SaveGameMetadata metadata, AdventureState savedState);
	}
}
