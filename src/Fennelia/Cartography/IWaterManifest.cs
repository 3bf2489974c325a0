namespace Fennelia.Cartography
{
    /// <summary>
    /// Water data of a theme as the game logic sees it; the visual manifest adds the textures and
    /// brushes.
    /// </summary>
    public interface IWaterManifest
    {
    }
}
