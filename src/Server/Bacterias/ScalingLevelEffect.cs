/*
 * Options for combining a scaling level with a custom effect value.
 */
namespace SongsOfConquest.Server.Bacterias
{
    public enum ScalingLevelEffect
    {
        None,
        AddScalingLevelToCustomValue,
        MultiplyCustomEffectValueWithScalingLevel
    }
}
