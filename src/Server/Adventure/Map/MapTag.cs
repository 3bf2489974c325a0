namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    /// <summary>
    /// Categories used to filter maps.
    /// </summary>
    public enum MapTag
    {
        Uncategorized,
        Solo,               // available for both Single and Co-op. If uncertain by the author, it should be considered a Single map
        Coop,               // better suited for Co-op modes. No restrictions on usage in Single
        Challenge,
        Story,
        Pvp
    }
}
