namespace Fennelia.Cartography
{
    /// <summary>
    /// Road data of a theme as the game logic sees it; the visual manifest adds the textures.
    /// </summary>
    public interface IRoadManifest
    {
    }
}
