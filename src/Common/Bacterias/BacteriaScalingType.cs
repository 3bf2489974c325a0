/*
 * Bacteria scaling triggers: None, the default, or LevelInterval.
 */
namespace SongsOfConquest.Common.Bacterias
{
    public enum BacteriaScalingType
    {
        None,
        LevelInterval
    }
}
