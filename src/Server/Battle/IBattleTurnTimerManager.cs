/*
 * Reports the seconds left on the battle turn timer.
 */
namespace SongsOfConquest.Server.Battle
{
    public interface IBattleTurnTimerManager
    {
        float TimeLeftInSeconds();
    }
}
