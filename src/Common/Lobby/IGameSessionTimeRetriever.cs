/*
 * Returns elapsed game-session time as a whole number of seconds.
 */
namespace SongsOfConquest.Common.Lobby
{
	public interface IGameSessionTimeRetriever
	{
		int GetSecondsPassed();
	}
}
