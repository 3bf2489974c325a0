/*
 * Reports whether an item can be unequipped and whether a resort is needed afterwards.
 */
namespace SongsOfConquest.Common.Adventure
{
    public struct CanUnequipResult
    {
        public bool CanUnequip;
        public bool NeedsResort;
    }
}
