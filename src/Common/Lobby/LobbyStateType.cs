/*
 * New is 0 and Loading 1; Lobby is an alias of New, which also makes it the default.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum LobbyStateType
	{
		New,
		Loading,
		Lobby = New,
	}
}
