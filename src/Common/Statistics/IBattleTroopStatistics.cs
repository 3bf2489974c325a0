/*
 * Battle record for one troop: id, reference, garrison origin, damage taken and inflicted, moves,
 * and units before the fight. AbilityUses is read-only, while the other members are settable.
 */
#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleTroopStatistics
    {
        public int Id { get; set; }
        public TroopReference Reference { get; set; }
        public bool IsFromGarrison { get; set; }
        public DamageStatistics DamageTaken { get; set; }
        public DamageStatistics DamageInflicted { get; set; }
        public int Moves { get; set; }
        public int AbilityUses { get; }
        public int UnitsBeforeFight { get; set; }
    }
}
