using System;

namespace SongsOfConquest.Client.ConfigAndSettings
{
    /// <summary>How the camera zoom reacts to input.</summary>
    public interface IZoomSettings
    {
        Action OnSettingsChanged { get; set; }
        float Sensitivity { get; set; }
        float ActiveEase { get; set; }
        float PassiveEase { get; set; }
        float SecondaryEase { get; set; }
        bool NormalizeDistanceCurve { get; set; }
        bool Invert { get; set; }

        /// <summary>Zoom a gamepad player starts at on the adventure map; null keeps the current zoom.</summary>
        float? GamepadAdventureDefaultZoom { get; set; }
    }
}
