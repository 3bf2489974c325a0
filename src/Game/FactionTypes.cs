namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a faction by its index (0 is neutral); negative values are not a faction yet.
    /// </summary>
    public enum FactionTypes
    {
        Neutral = 0,
        None = Neutral,
        Nuetral = Neutral,
        NEUTRAL_FACTION_INDEX = Neutral,

        Arleon = 1,
        Loth = 2,
        Barya = 3,
        Rana = 4,
        Vanir = 5,

        Alchemists = 6,
        Elementalists = 7,
        Macrosages = 8,
        Sporemongers = 9,
        Alliance = 10,
        Castle = 11,
        Chaos = 12,
        Cult = 13,
        Dungeon = 14,
        Human = 15,
        Imperium = 16,
        Order = 17,
        RebelForest = 18,
        RebelNeutral = 19,
        Sylvannia = 20,
        Town = 21,
        Tronos = 22,
        Volkar = 23,

        // One past the last faction; also what an unset (negative) faction index maps to.
        MAX = 24,

        Randomize = -1,
        Multi = -2,
        Blank = -3,
    }
}
