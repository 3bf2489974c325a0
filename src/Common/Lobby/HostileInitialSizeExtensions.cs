/*
 * Turns both enum settings into multipliers by reading each value as a percentage, so a value of
 * 150 yields 1.5.
 */
namespace SongsOfConquest.Common.Lobby
{
    public static class HostileInitialSizeExtensions
    {
        public static float GetSizeMultiplier(this HostileInitialSize size)
        {
            return (int)size * 1.0f / 100.0f;
        }

        public static float GetMultiplier(this HostileGrowthSpeed growthSpeed)
        {
            return (int)growthSpeed * 1.0f / 100.0f;
        }
    }
}
