/*
 * Exposes test cheat switches as booleans stored through the given SettingsStore, one key per
 * property named after it. ClientSettings passes the "cheats" child store, so the keys read as
 * "settings.cheats.<name>".
 */
namespace SongsOfConquest.Client.Settings
{
    /// <summary>Cheat switches for testing, all off unless turned on; kept in PlayerPrefs.</summary>
    public class ClientCheatSettings
    {
        private readonly SettingsStore _store;

        public ClientCheatSettings(SettingsStore store)
        {
            _store = store;
        }

        public bool AllWieldersToDoomstacks
        {
            // Every switch defaults to false when its key is missing, and setting the value
            // already stored writes nothing and raises no change.
            get => _store.GetBool(nameof(AllWieldersToDoomstacks), false);
            set => _store.SetBool(nameof(AllWieldersToDoomstacks), value);
        }

        public bool DisableBuildTimes
        {
            get => _store.GetBool(nameof(DisableBuildTimes), false);
            set => _store.SetBool(nameof(DisableBuildTimes), value);
        }

        public bool FillEssenceWallet
        {
            get => _store.GetBool(nameof(FillEssenceWallet), false);
            set => _store.SetBool(nameof(FillEssenceWallet), value);
        }

        public bool GiveTroopsMuchDamage
        {
            get => _store.GetBool(nameof(GiveTroopsMuchDamage), false);
            set => _store.SetBool(nameof(GiveTroopsMuchDamage), value);
        }

        public bool GiveTroopsMuchMovementAndInitiative
        {
            get => _store.GetBool(nameof(GiveTroopsMuchMovementAndInitiative), false);
            set => _store.SetBool(nameof(GiveTroopsMuchMovementAndInitiative), value);
        }
    }
}
