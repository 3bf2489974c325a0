namespace Fennelia.Cartography
{
    /// <summary>
    /// How a value update treats the value already on the tile, using the update's modeData list.
    /// </summary>
    public enum CartographyValueUpdateMode
    {
        Override = 0,
        Mode = Override,
        Keep = 1,
        Mask = 2,
        Remove = 3,
        Faction = 4
    }
}
