/*
 * Add and AddToCustomValue share value 0, so they compare equal.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellScalingEffect
    {
        Add,
        AddToCustomValue = Add,
    }
}
