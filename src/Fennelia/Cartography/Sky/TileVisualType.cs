namespace Fennelia.Cartography.Sky
{
    /// <summary>
    /// Ground type index within a theme.
    /// </summary>
    public enum TileVisualType
    {
        Seabed = 0,
        Arid = 1,
        Dry = 2,
        Temperate = 3,
        Wet = 4,
        Special = 5
    }
}
