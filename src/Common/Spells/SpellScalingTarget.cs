/*
 * Spell scaling targets: Duration (0) or TargetAmount (1).
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellScalingTarget
    {
        Duration,
        TargetAmount
    }
}
