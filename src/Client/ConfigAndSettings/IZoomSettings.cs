namespace SongsOfConquest.Client.ConfigAndSettings
{
    /// <summary>How the camera zoom reacts to input.</summary>
    public interface IZoomSettings
    {
        float Sensitivity { get; set; }
        bool Invert { get; set; }

        /// <summary>Zoom a gamepad player starts at on the adventure map; null keeps the current zoom.</summary>
        float? GamepadAdventureDefaultZoom { get; set; }
    }
}
