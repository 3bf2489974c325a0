/*
 * Gives access to battle statistics through a single Get call.
 */
#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleStatisticsManager
    {
        IBattleStatistics Get();
    }
}
