namespace SongsOfConquest.Common
{
    /// <summary>
    /// Slots 10 to 12 are single trinkets; AnyHand and AnyTrinket match any slot of that kind.
    /// </summary>
    public enum ArtifactSlot
    {
        None = 0,
        Head = 1,
        Chest = 2,
        Hands = 3,
        MainHand = 4,
        OffHand = 5,
        BothHands = 6,
        AnyHand = 7,
        Feet = 8,
        AnyTrinket = 9,
        Trinket1 = 10,
        Trinket2 = 11,
        Trinket3 = 12,
        /// <summary>
        /// No slot set: the same value as None.
        /// </summary>
        Undefined = None
    }

    
}
