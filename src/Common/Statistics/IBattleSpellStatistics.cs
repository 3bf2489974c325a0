/*
 * Read-only battle spell entry: spell type and tier.
 */
namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleSpellStatistics
    {
        SpellTypes Type { get; }
        int Tier { get; }
    }
}
