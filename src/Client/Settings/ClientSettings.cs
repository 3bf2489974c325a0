/*
 * Holds the player's options in PlayerPrefs under the "settings." prefix, each property using the
 * key of its own name with a default for a missing key. The constructor builds one root
 * SettingsStore bound to RaiseChanged and hands child stores to the debug, cheat, gamepad and zoom
 * groups. A write in any group that actually changes a stored value therefore saves PlayerPrefs
 * and raises OnSettingsChanged. Enums are stored as their integer values.
 */
using System;
using SongsOfConquest.Client.ConfigAndSettings;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>
    /// Client options stored in the engine's PlayerPrefs under "settings."; a missing key reads
    /// as the default. Every change is saved at once and raises OnSettingsChanged.
    /// </summary>
    public class ClientSettings : IClientSettings
    {
        /// <summary>
        /// This is the root of every key: Fullscreen is saved as "settings.Fullscreen", and
        /// DisableBuildTimes as "settings.cheats.DisableBuildTimes".
        /// </summary>
        public const string Prefix = "settings.";

        private readonly SettingsStore _store;

        /// <summary>
        /// Subscribers are called after the value is saved, once per write that changes
        /// PlayerPrefs; a setter given the value already stored raises nothing.
        /// </summary>
        public event Action OnSettingsChanged;

        public ClientSettings()
        {
            // The root store must exist first, because every group's store is derived from it and
            // inherits RaiseChanged as its callback.
            _store = new SettingsStore(Prefix, RaiseChanged);
            Debug = new ClientDebugSettings(_store.CreateChild("debug"));
            Cheats = new ClientCheatSettings(_store.CreateChild("cheats"));
            Gamepad = new ClientGamepadSettings(_store.CreateChild("gamepad"));
            // The zoom settings also keep their own OnSettingsChanged action, which they call on
            // every set. A zoom change that alters the stored value therefore triggers both that
            // action and this class's event.
            var zoom = new ClientZoomSettings(_store.CreateChild("zoom"));
            ZoomSettings = zoom;
        }

        public ClientDebugSettings Debug { get; }

        public ClientCheatSettings Cheats { get; }

        public ClientGamepadSettings Gamepad { get; }

        public IZoomSettings ZoomSettings { get; }

        public int TotalAdventureGamesFinishedCount
        {
            get => _store.GetInt(nameof(TotalAdventureGamesFinishedCount), 0);
            set => _store.SetInt(nameof(TotalAdventureGamesFinishedCount), value);
        }

        public bool Fullscreen
        {
            get => _store.GetBool(nameof(Fullscreen), true);
            set => _store.SetBool(nameof(Fullscreen), value);
        }

        public EnergySaveType EnergySave
        {
            // The value is cast back from an int without validation; a missing key gives Off.
            get => (EnergySaveType)_store.GetInt(nameof(EnergySave), (int)EnergySaveType.Off);
            set => _store.SetInt(nameof(EnergySave), (int)value);
        }

        public bool EnableBattleTroopFacingSameDirection
        {
            get => _store.GetBool(nameof(EnableBattleTroopFacingSameDirection), false);
            set => _store.SetBool(nameof(EnableBattleTroopFacingSameDirection), value);
        }

        public UISize UISize
        {
            get => (UISize)_store.GetInt(nameof(UISize), (int)UISize.Normal);
            set => _store.SetInt(nameof(UISize), (int)value);
        }

        public bool UseVSync
        {
            get => _store.GetBool(nameof(UseVSync), true);
            set => _store.SetBool(nameof(UseVSync), value);
        }

        public int TargetFramerate
        {
            get => _store.GetInt(nameof(TargetFramerate), 60);
            set => _store.SetInt(nameof(TargetFramerate), value);
        }

        public bool CameraFollowOwnCommanders
        {
            get => _store.GetBool(nameof(CameraFollowOwnCommanders), true);
            set => _store.SetBool(nameof(CameraFollowOwnCommanders), value);
        }

        public bool CameraFollowAllyCommanders
        {
            get => _store.GetBool(nameof(CameraFollowAllyCommanders), true);
            set => _store.SetBool(nameof(CameraFollowAllyCommanders), value);
        }

        public bool CameraFollowHostileCommanders
        {
            get => _store.GetBool(nameof(CameraFollowHostileCommanders), true);
            set => _store.SetBool(nameof(CameraFollowHostileCommanders), value);
        }

        public bool MovementRange
        {
            get => _store.GetBool(nameof(MovementRange), true);
            set => _store.SetBool(nameof(MovementRange), value);
        }

        public string StoredResolution
        {
            // An empty string stands for no chosen resolution; SettingsStore.SetString also turns
            // null into empty.
            get => _store.GetString(nameof(StoredResolution), string.Empty);
            set => _store.SetString(nameof(StoredResolution), value);
        }

        public bool ConfirmEndTurn
        {
            get => _store.GetBool(nameof(ConfirmEndTurn), true);
            set => _store.SetBool(nameof(ConfirmEndTurn), value);
        }

        public int EndTurnProvider
        {
            get => _store.GetInt(nameof(EndTurnProvider), 0);
            set => _store.SetInt(nameof(EndTurnProvider), value);
        }

        public bool AllowVIP
        {
            get => _store.GetBool(nameof(AllowVIP), false);
            set => _store.SetBool(nameof(AllowVIP), value);
        }

        public int AmountOfAutoSavesPerLevel
        {
            get => _store.GetInt(nameof(AmountOfAutoSavesPerLevel), 5);
            set => _store.SetInt(nameof(AmountOfAutoSavesPerLevel), value);
        }

        public int AmountOfQuickSaves
        {
            get => _store.GetInt(nameof(AmountOfQuickSaves), 5);
            set => _store.SetInt(nameof(AmountOfQuickSaves), value);
        }

        public int FrequencyOfAutoSaves
        {
            // Reads are floored at 1 while the stored value is left as written. For example, a
            // stored 0 or -3 reads back as 1.
            get => Math.Max(1, _store.GetInt(nameof(FrequencyOfAutoSaves), 1));
            // The setter compares against the raw stored value. Writing 1 over a stored 0
            // therefore saves and raises the event, even though the getter returned 1 before and
            // after.
            set => _store.SetInt(nameof(FrequencyOfAutoSaves), value);
        }

        public bool AutoequipStrongerArtifacts
        {
            get => _store.GetBool(nameof(AutoequipStrongerArtifacts), true);
            set => _store.SetBool(nameof(AutoequipStrongerArtifacts), value);
        }

        public bool EnableDOF
        {
            get => _store.GetBool(nameof(EnableDOF), true);
            set => _store.SetBool(nameof(EnableDOF), value);
        }

        public bool EdgePannig
        {
            get => _store.GetBool(nameof(EdgePannig), true);
            set => _store.SetBool(nameof(EdgePannig), value);
        }

        public int ExtraBattleDelays
        {
            get => _store.GetInt(nameof(ExtraBattleDelays), 0);
            set => _store.SetInt(nameof(ExtraBattleDelays), value);
        }

        public bool UseDamagePreview
        {
            get => _store.GetBool(nameof(UseDamagePreview), true);
            set => _store.SetBool(nameof(UseDamagePreview), value);
        }

        private void RaiseChanged()
        {
            // The root store and every child store call this after a save; with no subscribers
            // nothing happens.
            OnSettingsChanged?.Invoke();
        }
    }
}
