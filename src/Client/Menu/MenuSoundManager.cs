/*
 * Plays menu sound effects through a static instance so UI code can call PlayMenuSound without
 * injection. The instance is set in Initialize and cleared in Dispose, and calls outside that
 * window are ignored. A setting either names a default sound, turned into a key through the
 * injected manifest, or overrides it with a raw sound key; null or empty keys post nothing.
 */
using System;
using Fennelia.Sound;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    [Serializable]
    public class MenuSoundSetting
    {
        public MenuSounds Default;
        public bool OverrideDefault;
        /// <summary>
        /// Used instead of Default only when OverrideDefault is set.
        /// </summary>
        public string SoundKey;
    }

    [Serializable]
    public class MenuSoundDefinition
    {
        public MenuSoundSetting ClickSound = new MenuSoundSetting { Default = MenuSounds.Click };
        public MenuSoundSetting SliderIncreaseSound = new MenuSoundSetting { Default = MenuSounds.SliderIncrease };
        public MenuSoundSetting SliderDecreaseSound = new MenuSoundSetting { Default = MenuSounds.SliderDecrease };

        /// <summary>
        /// Hover defaults to None, which maps to no key and so stays silent unless overridden.
        /// </summary>
        public MenuSoundSetting HoverSound = new MenuSoundSetting { Default = MenuSounds.None };
    }

    public class MenuSoundManager : IInitializable, IDisposable
    {
        /// <summary>
        /// Last initialized instance; a second manager initializing replaces it, and either
        /// manager's Dispose clears it.
        /// </summary>
        private static MenuSoundManager _instance;
        private ISoundManager _soundManager;
        private IMenuSoundManifest _menuSoundManifest;

        [Inject]
        public MenuSoundManager(ISoundManager soundManager, IMenuSoundManifest menuSoundManifest)
        {
            _soundManager = soundManager;
            _menuSoundManifest = menuSoundManifest;
        }

        public void Initialize()
        {
            _instance = this;
        }

        public void Dispose()
        {
            _instance = null;
        }

        public static void PlayMenuSound(MenuSoundSetting sound)
        {
            if (sound.OverrideDefault)
            {
                _instance?.TryPlaySound(sound.SoundKey);
            }
            else
            {
                _instance?.TryPlaySound(sound.Default);
            }
        }

        public static void PlayMenuSound(MenuSounds sound)
        {
            _instance?.TryPlaySound(sound);
        }

        private void TryPlaySound(MenuSounds sound)
        {
            TryPlaySound(GetSoundKey(sound));
        }

        private void TryPlaySound(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                _soundManager.PostEvent(key);
            }
        }

        private string GetSoundKey(MenuSounds sound)
        {
            switch (sound)
            {
                case MenuSounds.Click:
                    return _menuSoundManifest.ClickKey;
                case MenuSounds.Cancel:
                    return _menuSoundManifest.CancelKey;
                case MenuSounds.Select:
                    return _menuSoundManifest.SelectKey;
                case MenuSounds.SliderDecrease:
                    return _menuSoundManifest.SliderDecreaseKey;
                case MenuSounds.SliderIncrease:
                    return _menuSoundManifest.SliderIncreaseKey;
                case MenuSounds.Hover:
                    return _menuSoundManifest.HoverKey;
                case MenuSounds.ClickGameButton:
                    return _menuSoundManifest.ClickGameButtonKey;
                case MenuSounds.ClickMenuButton:
                    return _menuSoundManifest.ClickMenuButtonKey;
                // Unmapped values such as None yield null, which TryPlaySound treats as no sound.
                default:
                    return null;
            }
        }
    }
}
