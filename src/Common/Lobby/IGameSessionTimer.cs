/*
 * Reports seconds passed in a session and stores the current count.
 */
namespace SongsOfConquest.Common.Lobby
{
	public interface IGameSessionTimer
	{

        int GetSecondsPassed();
        void StoreSecondsPassed();
    }
}
