/*
 * Whether a summon scales with troop size or with commander level.
 */
namespace SongsOfConquest.Common
{
    public enum TroopAbilitySummonScaling
    {
        TroopSize,
        CommanderLevel
    }
}
