/*
 * Exposes gamepad options through a SettingsStore that ClientSettings scopes to
 * "settings.gamepad.", and nests GamepadDebugSettings one level deeper, so its keys read
 * "settings.gamepad.debug.<name>". The three switches default to true and CameraSensitivity to
 * 0.5.
 */
namespace SongsOfConquest.Client.Settings
{
    /// <summary>Gamepad options, kept in PlayerPrefs.</summary>
    public class ClientGamepadSettings
    {
        private readonly SettingsStore _store;

        public ClientGamepadSettings(SettingsStore store)
        {
            _store = store;
            // The child store shares this store's change callback, so debug writes also raise
            // ClientSettings.OnSettingsChanged.
            DebugSettings = new GamepadDebugSettings(store.CreateChild("debug"));
        }

        public GamepadDebugSettings DebugSettings { get; }

        public bool AutoAim
        {
            get => _store.GetBool(nameof(AutoAim), true);
            set => _store.SetBool(nameof(AutoAim), value);
        }

        public bool AutoPathOnRelease
        {
            get => _store.GetBool(nameof(AutoPathOnRelease), true);
            set => _store.SetBool(nameof(AutoPathOnRelease), value);
        }

        public bool CameraAcceleration
        {
            get => _store.GetBool(nameof(CameraAcceleration), true);
            set => _store.SetBool(nameof(CameraAcceleration), value);
        }

        /// <summary>From 0 (slowest) to 1 (fastest).</summary>
        public float CameraSensitivity
        {
            get => _store.GetFloat(nameof(CameraSensitivity), 0.5f);
            // The value is written as given; this setter does not clamp it to the 0 to 1 range.
            set => _store.SetFloat(nameof(CameraSensitivity), value);
        }
    }
}
