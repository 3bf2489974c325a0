/*
 * Exposes developer switches and a content profile filter stored through a SettingsStore that
 * ClientSettings scopes to "settings.debug.", so each property uses the key of its own name.
 * Booleans default to false except RandomEvents and EnableMoveToPosition, which default to true. A
 * missing key yields the default without writing it. The constant key is spelled out with the full
 * "settings.debug." prefix because it is read from PlayerPrefs directly instead of through the
 * store.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>Developer switches of the client, kept in PlayerPrefs.</summary>
    public class ClientDebugSettings
    {
        /// <summary>PlayerPrefs key (read directly) that turns on detailed modifier descriptions.</summary>
        public const string ShowExtensiveBacteriaDetailsKey = "settings.debug.showExtensiveBacteriaDetails";

        /// <summary>
        /// Default content filter: every profile except the member and VIP ones, which belong to
        /// accounts the local offline user does not have.
        /// </summary>
        public const ContentProfileType DefaultContentProfile = ContentProfileType.Any & ~(ContentProfileType.Member | ContentProfileType.VIP);

        /// <summary>
        /// The prefix of this store decides the full PlayerPrefs keys of every property below.
        /// </summary>
        private readonly SettingsStore _store;

        public ClientDebugSettings(SettingsStore store)
        {
            _store = store;
        }

        public ContentProfileType ContentProfile
        {
            // The profile is stored as its integer value and cast back with no range check. With
            // no key stored, the result keeps every flag of Any except Member and VIP.
            get => (ContentProfileType)_store.GetInt(nameof(ContentProfile), (int)DefaultContentProfile);
            // SettingsStore.SetInt skips both the save and the change notification when the same
            // integer is already stored.
            set => _store.SetInt(nameof(ContentProfile), (int)value);
        }

        public bool CriticalHits
        {
            get => _store.GetBool(nameof(CriticalHits), false);
            set => _store.SetBool(nameof(CriticalHits), value);
        }

        public bool RandomEvents
        {
            // RandomEvents is on unless it is turned off, unlike most switches here.
            get => _store.GetBool(nameof(RandomEvents), true);
            set => _store.SetBool(nameof(RandomEvents), value);
        }

        public bool DisableAdventureHoverIndicators
        {
            get => _store.GetBool(nameof(DisableAdventureHoverIndicators), false);
            set => _store.SetBool(nameof(DisableAdventureHoverIndicators), value);
        }

        public bool DisableAutomaticWielderSelection
        {
            get => _store.GetBool(nameof(DisableAutomaticWielderSelection), false);
            set => _store.SetBool(nameof(DisableAutomaticWielderSelection), value);
        }

        public bool DisableBattleAI
        {
            get => _store.GetBool(nameof(DisableBattleAI), false);
            set => _store.SetBool(nameof(DisableBattleAI), value);
        }

        public bool DisableBattleStackSizes
        {
            get => _store.GetBool(nameof(DisableBattleStackSizes), false);
            set => _store.SetBool(nameof(DisableBattleStackSizes), value);
        }

        public bool DisableBattleUIAndHoverElements
        {
            get => _store.GetBool(nameof(DisableBattleUIAndHoverElements), false);
            set => _store.SetBool(nameof(DisableBattleUIAndHoverElements), value);
        }

        public bool EnableAnalyticsLogs
        {
            get => _store.GetBool(nameof(EnableAnalyticsLogs), false);
            set => _store.SetBool(nameof(EnableAnalyticsLogs), value);
        }

        public bool EnableBattleInteractiveCamera
        {
            get => _store.GetBool(nameof(EnableBattleInteractiveCamera), false);
            set => _store.SetBool(nameof(EnableBattleInteractiveCamera), value);
        }

        public bool EnableExtraZoomOutInAdventure
        {
            get => _store.GetBool(nameof(EnableExtraZoomOutInAdventure), false);
            set => _store.SetBool(nameof(EnableExtraZoomOutInAdventure), value);
        }

        public bool EnableMoveToPosition
        {
            // EnableMoveToPosition is also on by default.
            get => _store.GetBool(nameof(EnableMoveToPosition), true);
            set => _store.SetBool(nameof(EnableMoveToPosition), value);
        }
    }
}
