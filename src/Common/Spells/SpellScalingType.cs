/*
 * Spell scaling triggers: None, the default 0, or LevelInterval.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellScalingType
    {
        None,
        LevelInterval
    }
}
