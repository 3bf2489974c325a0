namespace SongsOfConquest.Common
{
    /// <summary>
    /// The values are not contiguous: 6, 7 and 9 are not used, so do not treat them as array
    /// indices.
    /// </summary>
    public enum InventorySlot
    {
        None = 0,
        Head = 1,
        Chest = 2,
        Hands = 3,
        MainHand = 4,
        OffHand = 5,
        Feet = 8,
        Trinket1 = 10,
        Trinket2 = 11,
        Trinket3 = 12,
        /// <summary>
        /// Not equipped: the same value as None, which unequipping writes.
        /// </summary>
        Stash = None
    }
}
