namespace Fennelia.Cartography
{
    /// <summary>
    /// How a value update treats the value already on the tile, using the update's modeData list:
    /// Override writes always; Keep writes unless the current value is listed; Mask writes only
    /// where the current value is listed; Remove clears listed values; Faction writes the owning
    /// faction's value (resolved before the update is made, then written like Override).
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
