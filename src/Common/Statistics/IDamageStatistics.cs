/*
 * Damage summary: total amount, a count and kills.
 */
#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IDamageStatistics
    {
        int Amount { get; }
        int Count { get; }
        int Kills { get; }
    }
}
