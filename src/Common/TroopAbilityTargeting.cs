/*
 * Hex targeting modes for troop abilities, from no target to an area of radius two.
 */
namespace SongsOfConquest.Common
{
    public enum TroopAbilityTargeting
    {
        None,
        AnyHex,
        EmptyReachableHex,
        EmptyAdjacentHex,
        AnyHexAndAdjacentHexes,
        AnyHexAndRadius2
    }
}
