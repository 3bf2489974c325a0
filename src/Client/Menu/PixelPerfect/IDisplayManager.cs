namespace SongsOfConquest.Client.Menu.PixelPerfect
{
    /// <summary>The display mode: full screen or windowed, the resolution, and the resolutions offered.</summary>
    public interface IDisplayManager
    {
    }
}
