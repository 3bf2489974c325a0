using System;
using SongsOfConquest.Client.ConfigAndSettings;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>The player's client options, kept between sessions.</summary>
    public interface IClientSettings
    {
        /// <summary>Raised after any option changed.</summary>
        event Action OnSettingsChanged;

        ClientDebugSettings Debug { get; }
        ClientCheatSettings Cheats { get; }
        ClientGamepadSettings Gamepad { get; }
        IZoomSettings ZoomSettings { get; }

        int TotalAdventureGamesFinishedCount { get; set; }
        bool Fullscreen { get; set; }
        EnergySaveType EnergySave { get; set; }
        bool EnableBattleTroopFacingSameDirection { get; set; }
        UISize UISize { get; set; }
        bool UseVSync { get; set; }
        /// <summary>Frames per second to aim for.</summary>
        int TargetFramerate { get; set; }
        bool CameraFollowOwnCommanders { get; set; }
        bool CameraFollowAllyCommanders { get; set; }
        bool CameraFollowHostileCommanders { get; set; }
        bool MovementRange { get; set; }
        /// <summary>The chosen screen resolution as text; empty when none was chosen.</summary>
        string StoredResolution { get; set; }
        bool ConfirmEndTurn { get; set; }
        /// <summary>Index of the end-turn button behaviour (an EndTurnProviderTypes value).</summary>
        int EndTurnProvider { get; set; }
        /// <summary>Whether the player agreed to show names and descriptions the config gives to particular users.</summary>
        bool AllowVIP { get; set; }
        int AmountOfAutoSavesPerLevel { get; set; }
        int AmountOfQuickSaves { get; set; }
        /// <summary>Auto-save every this many rounds (at least 1).</summary>
        int FrequencyOfAutoSaves { get; set; }
        bool AutoequipStrongerArtifacts { get; set; }
        bool EnableDOF { get; set; }
        bool EdgePannig { get; set; }
        /// <summary>Extra pause after battle actions, in tenths of a second.</summary>
        int ExtraBattleDelays { get; set; }
        bool UseDamagePreview { get; set; }
    }
}
