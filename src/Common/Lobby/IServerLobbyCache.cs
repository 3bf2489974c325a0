/*
 * Keeps one loaded AdventureState for the server lobby, readable and replaceable through a single
 * property.
 */
using Zenject;
namespace SongsOfConquest.Common.Lobby
{
	using SongsOfConquest.Common.Gamestate.Global;
	using Zenject;
	public interface IServerLobbyCache
	{
		AdventureState LoadedState { get; set; }
	}
}
