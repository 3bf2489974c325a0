/*
 * A Unity asset that lists the built-in commander definitions and answers case-insensitive lookups
 * by unique name, including mod commanders added at runtime. Lookups go through _allWielders,
 * which is keyed by the lower-cased unique name. TryAddLocalWielders fills it from the asset's
 * array plus _modWielders the first time a query needs it, and again whenever a rebuild is forced.
 * Adding or clearing mod commanders updates that table and raises OnChanged, while Get and
 * GetByName return _defaultWielder for unknown or empty names. A separate fixed list names the
 * commanders offered in base-game skirmish.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    [CreateAssetMenu(fileName = "WielderManifest", menuName = "Commanders/Wielder Manifest")]
    public class WielderManifest : ScriptableObject, IWielderManifest, IWielderLookup
    {   
        [SerializeField] private LocalCommanderDefinition _defaultWielder;
        [SerializeField] private LocalCommanderDefinition[] _localWielders;

        private Dictionary<string, CommanderReference> _allReferences = new Dictionary<string, CommanderReference>();
        private Dictionary<string, ICommanderDefinition> _allWielders = new Dictionary<string, ICommanderDefinition>();
        private Dictionary<string, ICommanderDefinition> _modWielders = new Dictionary<string, ICommanderDefinition>();

        public System.Action OnChanged { get; set; }

        /// <summary>
        /// Reads the table as it stands without building it, so it returns 0 until a query or
        /// AddModWielder has run.
        /// </summary>
        public int Count => _allWielders.Count;

        public IReadOnlyList<CommanderReference> BaseGameSkirmishCommanders => _baseGameSkirmishCommanders;
        /// <summary>
        /// These names are in mixed case. Lookups lower-case them, so they still match the
        /// lower-case keys.
        /// </summary>
        private readonly List<CommanderReference> _baseGameSkirmishCommanders = new List<CommanderReference>
        {
            new CommanderReference("Aleah"), 
            new CommanderReference("Ambertina"), 
            new CommanderReference("BaronAldus"), 
            new CommanderReference("BaronSilverlink"), 
            new CommanderReference("Bihgli"), 
            new CommanderReference("BrotherHillar"), 
            new CommanderReference("Cecilia"), 
            new CommanderReference("Cheekham"), 
            new CommanderReference("Coral"), 
            new CommanderReference("DoctorMarjatta"), 
            new CommanderReference("EthylleErnaline"), 
            new CommanderReference("Everthink"), 
            new CommanderReference("GiandraStormspire"), 
            new CommanderReference("Gnaw"), 
            new CommanderReference("Itchamo"), 
            new CommanderReference("LadyElisaHammond"), 
            new CommanderReference("MagnoliaSilverlink"), 
            new CommanderReference("Mehry"), 
            new CommanderReference("Merkoth"), 
            new CommanderReference("Msugna"), 
            new CommanderReference("Nimander"), 
            new CommanderReference("Pcha"), 
            new CommanderReference("Peradine"), 
            new CommanderReference("Rasc"), 
            new CommanderReference("Ravenfayre"), 
            new CommanderReference("RikTap"), 
            new CommanderReference("Rlac"), 
            new CommanderReference("Roderick"), 
            new CommanderReference("Rosewater"), 
            new CommanderReference("Sanaz"), 
            new CommanderReference("Silkspool"), 
            new CommanderReference("SlaKin"), 
            new CommanderReference("Soughtfor"), 
            new CommanderReference("Tchyra"), 
            new CommanderReference("ViljaOfThornecliff"), 
            new CommanderReference("Wiesh")
        };

        public bool Has(CommanderReference reference)
        {
            return HasByName(reference.Name);
        }

        public bool HasByName(string wielderUniqueName)
        {
            if (string.IsNullOrEmpty(wielderUniqueName)) return false;
            TryAddLocalWielders(false);
            // Lower-casing the name here is what makes lookups case-insensitive, because the keys
            // are lower-cased when they are added.
            return _allWielders.ContainsKey(wielderUniqueName.ToLower());
        }

        public ICommanderDefinition Get(CommanderReference reference)
        {
            return GetByName(reference.Name);
        }

        public ICommanderDefinition GetByName(string wielderUniqueName)
        {
            if (string.IsNullOrEmpty(wielderUniqueName)) return _defaultWielder;
            TryAddLocalWielders(false);
            // A missing name returns _defaultWielder rather than null, so callers cannot tell a
            // miss from the default; HasByName tells them apart.
            return _allWielders.GetValueOrDefault(wielderUniqueName.ToLower(), _defaultWielder);
        }

        public IEnumerable<ICommanderDefinition> GetAll(bool hideCampaign)
        {
            TryAddLocalWielders(false);
            // hideCampaign drops only the definitions whose Usage is Campaign.
            return !hideCampaign ? _allWielders.Values : _allWielders.Values.Where(x => x.Usage != CommanderUsageType.Campaign);
        }

        private void TryAddLocalWielders(bool forceRefresh)
        {
            // A filled table is reused unless a rebuild is forced. An empty table is rebuilt on
            // every call, which keeps happening while the asset has no wielders and there are no
            // mods.
            if (_allWielders != null && _allWielders.Count > 0 && !forceRefresh) return;
            _allReferences ??= new Dictionary<string, CommanderReference>();
            _allWielders   ??= new Dictionary<string, ICommanderDefinition>();
            _allReferences.Clear();
            // Clearing before refilling lets a forced rebuild drop mods that were removed from
            // _modWielders.
            _allWielders.Clear();
            for (var i = 0; i < _localWielders.Length; i++)
            {
                var localCommander = _localWielders[i];
                _allReferences.Add(localCommander.UniqueName.ToLower(), new CommanderReference(localCommander.UniqueName.ToLower()));
                // Dictionary.Add throws on a duplicate key, so two array entries whose names
                // differ only in letter case stop the build.
                _allWielders.Add(localCommander.UniqueName.ToLower(), localCommander);
            }

            foreach (var wielder in _modWielders)
            {
                // AddModWielder has already lower-cased the mod keys. A mod that shares a built-in
                // commander's name throws here.
                _allReferences.Add(wielder.Key.ToLower(), new CommanderReference(wielder.Key));
                _allWielders.Add(wielder.Key.ToLower(), wielder.Value);
            }
        }

        public IEnumerable<ICommanderDefinition> GetByFaction(int index)
        {
            // Matches the given faction index, plus playable definitions with FactionIndex 0, and
            // excludes campaign ones. Passing 0 therefore returns every non-campaign definition in
            // faction 0, whether playable or not.
            return GetAll(true).Where(x => x.FactionIndex == index || (x.FactionIndex == 0 && x.Usage.IsPlayable()));
        }

        public IEnumerable<ICommanderDefinition> GetAllModded() { return _modWielders.Values; }
        
        public void ClearModWielders()
        {
            _modWielders.Clear();
            // The forced rebuild removes the cleared mods from the lookup before listeners are
            // notified.
            TryAddLocalWielders(true);
            OnChanged?.Invoke();
        }

        public void AddModWielder(ICommanderDefinition commander)
        {
            // Builds the lookup first if it was never built, then adds to it directly. A
            // duplicate name throws before OnChanged fires.
            TryAddLocalWielders(false);
            _modWielders.Add(commander.UniqueName.ToLower(), commander);
            _allReferences.Add(commander.UniqueName.ToLower(), new CommanderReference(commander.UniqueName.ToLower()));
            _allWielders.Add(commander.UniqueName.ToLower(), commander);
            OnChanged?.Invoke();
        }

        public bool TryGetLocalWielderInByName(string wielderUniqueName, out ICommanderDefinition definition)
        {
            definition = null;
            if (string.IsNullOrEmpty(wielderUniqueName)) return false;
            // Searches only the asset's own array, not the mods, and does not need the table to be
            // built. SingleOrDefault throws if two entries match when case is ignored.
            definition = _localWielders.SingleOrDefault(x => string.Equals(x.UniqueName, wielderUniqueName, System.StringComparison.OrdinalIgnoreCase));
            return definition != null;
        }

        public Details.CommanderDetails GetDetails(CommanderReference reference, bool stats = false, List<Details.IDetails> specialisations = null)
        {
            var definition = Get(reference);
            // An unknown reference returns the default wielder's details, and a null
            // specialisations list becomes an empty one.
            return new Details.CommanderDetails {Description = {NameKey = definition.NameKey, DescriptionKey = definition.DescriptionKey, Icon = definition.Icon, Amount = 1}, ShowStats = stats, CurrentStats = definition.Stats, Specialisations = specialisations ?? new List<Details.IDetails>()};
        }

        public string ListWielders(ILocalizationHandler localizationHandler)
        {
            var result = new System.Text.StringBuilder();
            result.AppendLine("Name -> Identifier");
            // Sorted by localized name, campaign definitions included, though only playable
            // definitions are written out.
            foreach (var wielder in GetAll(false).OrderBy(x => localizationHandler.GetText(x.NameKey)))
            {
                if (wielder.Usage.IsPlayable()) result.AppendLine(localizationHandler.GetText(wielder.NameKey) + " -> " + wielder.UniqueName);
            }

            return result.ToString();
        }
        
        public void AddInternalWielder(LocalCommanderDefinition newInternalWielder)
        {
            // The table is not rebuilt and OnChanged is not raised. If lookups have already run,
            // the new wielder is found only after a forced rebuild such as the one in
            // ClearModWielders.
            System.Array.Resize(ref _localWielders, _localWielders.Length + 1);
            _localWielders[^1] = newInternalWielder;
        }
    }
}
