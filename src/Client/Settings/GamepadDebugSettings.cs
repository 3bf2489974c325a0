/*
 * Holds one developer switch, off by default, stored through the store ClientGamepadSettings
 * passes, so its key ends in "gamepad.debug.TweakJoyconCameraSpeed".
 */
namespace SongsOfConquest.Client.Settings
{
    /// <summary>Developer switches for gamepad handling.</summary>
    public class GamepadDebugSettings
    {
        private readonly SettingsStore _store;

        public GamepadDebugSettings(SettingsStore store)
        {
            _store = store;
        }

        public bool TweakJoyconCameraSpeed
        {
            get => _store.GetBool(nameof(TweakJoyconCameraSpeed), false);
            set => _store.SetBool(nameof(TweakJoyconCameraSpeed), value);
        }
    }
}
