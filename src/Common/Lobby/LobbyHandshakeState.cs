/*
 * Off and Ready are aliases of None (0), so only None and Handshaking (1) are distinct values.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum LobbyHandshakeState
	{
		None = 0,
		Handshaking = 1,
		Off = None,
		Ready = None,
	}
}
