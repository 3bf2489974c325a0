/*
 * Clears a team's turn-timer timeout strike, by team id.
 */
namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureTurnTimerManager
    {
        void ClearTimeOutStrike(int teamId);
    }
}
