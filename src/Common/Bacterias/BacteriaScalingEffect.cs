/*
 * Ways a bacteria can scale; None, value 0, is the default.
 */
namespace SongsOfConquest.Common.Bacterias
{
    public enum BacteriaScalingEffect
    {
        None,
        AddModifiers,
        MultiplyWithLevel,
        DoubleByInterval,
        AddToCustomValue
    }
}
