/*
 * Modes for GetMostValuableTroop: single stacks or combined stacks.
 */
namespace SongsOfConquest.Common
{
    public enum ValuableTroopMethod
    {
        SingleStacks,
        CombinedStacks
    }
}
