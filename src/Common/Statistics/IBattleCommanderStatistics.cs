/*
 * Settable battle record for a commander: id, reference and experience gained.
 */
#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleCommanderStatistics
    {
        public int Id { get; set; }
        public CommanderReference Reference { get; set; }
        public int XpGained { get; set; }
    }
}
