namespace Fennelia.Cartography
{
    /// <summary>
    /// How a grid overlay tile mixes with the terrain under it.
    /// </summary>
    public enum GridBlend
    {
    }
}
