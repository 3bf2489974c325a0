/*
 * Zoom options are stored through a SettingsStore scoped to "settings.zoom.". Each setter also
 * calls this class's own OnSettingsChanged action, whether or not the stored value changed.
 * GamepadAdventureDefaultZoom is optional: a missing key reads as null, and setting null deletes
 * the key.
 */
using System;
using SongsOfConquest.Client.ConfigAndSettings;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>The player's zoom options, kept in PlayerPrefs.</summary>
    public class ClientZoomSettings : IZoomSettings
    {
        private const string DefaultZoomKey = "GamepadAdventureDefaultZoom";

        private readonly SettingsStore _store;

        public ClientZoomSettings(SettingsStore store)
        {
            _store = store;
        }

        public Action OnSettingsChanged { get; set; }

        public float Sensitivity
        {
            get => _store.GetFloat(nameof(Sensitivity), 1f);
            set => Set(nameof(Sensitivity), value);
        }

        public bool Invert
        {
            get => _store.GetBool(nameof(Invert), false);
            set
            {
                _store.SetBool(nameof(Invert), value);
                OnSettingsChanged?.Invoke();
            }
        }

        public float? GamepadAdventureDefaultZoom
        {
            // HasKey is checked first because GetFloat alone cannot tell a missing key from a
            // stored 0.
            get => _store.HasKey(DefaultZoomKey) ? _store.GetFloat(DefaultZoomKey, 0f) : (float?)null;
            set
            {
                if (value.HasValue)
                {
                    _store.SetFloat(DefaultZoomKey, value.Value);
                }
                else
                {
                    _store.DeleteKey(DefaultZoomKey);
                }

                // This runs even when DeleteKey found no key or the value was unchanged.
                OnSettingsChanged?.Invoke();
            }
        }

        private void Set(string name, float value)
        {
            _store.SetFloat(name, value);
            OnSettingsChanged?.Invoke();
        }
    }
}
