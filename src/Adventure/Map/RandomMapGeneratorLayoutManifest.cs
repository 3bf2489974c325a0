/*
 * Keeps a cache of random map generator layouts, merged from three sources: local JSON assets,
 * layouts added from a remote source, and layouts added from mods. Each JSON is turned into a
 * RandomMapGeneratorLayout by RandomMapGeneratorLayoutResolver. Adding or clearing remote or mod
 * layouts only marks the cache dirty. The merged dictionary is rebuilt lazily by Refresh the next
 * time GetAll or GetByName runs. When two sources share an identifier, the entry with the higher
 * version wins.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// Immutable record of one layout's settings, filled once by the constructor; only the version
    /// string is converted, all other arguments are stored as given.
    /// </summary>
    public class RandomMapGeneratorLayout : IRandomMapGeneratorLayout
    {
        public string identifier { get; }
        public string description { get; }
        public bool enabled { get; }
        public System.Version version { get; }
        public AdventureWinCondition[] winConditions { get; }
        public string name { get; }
        public string blueprint { get; }
        public int playerCount { get; }
        public byte size { get; }
        public RandomMapGeneratorLayoutContainer[] layouts { get; }
        public string customWinText { get; }
        public string customLoseText { get; }
        public string gameConfig { get; }
        public bool hostileRestrictions { get; }
        public bool competitiveGroupedRegions { get; }
        public AtmosphereCondition[] atmosphereConditions { get; }
        public Fennelia.Sound.MusicType[] musicTypes { get; }
        public bool fightOrFlightFleeingEnabled { get; }
        public bool fightOrFlightJoiningEnabled { get; }
        public string modServiceIdentifier { get; }
        public string latestRegisteredVersion { get; }

        public RandomMapGeneratorLayout(
            string identifier,
            string name,
            string description,
            bool enabled,
            string version,
            AdventureWinCondition[] winConditions,
            string blueprint,
            int playerCount,
            byte size,
            RandomMapGeneratorLayoutContainer[] layouts,
            string customWinText,
            string customLoseText,
            string gameConfig,
            bool hostileRestrictions,
            bool competitiveGroupedRegions,
            AtmosphereCondition[] atmosphereConditions,
            Fennelia.Sound.MusicType[] musicTypes,
            bool fightOrFlightFleeingEnabled,
            bool fightOrFlightJoiningEnabled,
            string modServiceIdentifier,
            string latestRegisteredVersion
            )
        {
            this.identifier = identifier;
            this.name = name;
            this.description = description;
            this.enabled = enabled;
            // System.Version parses strings such as "1.2" or "1.2.3", and throws on a null or
            // malformed string, so a bad version fails construction.
            this.version = new System.Version(version);
            this.winConditions = winConditions;
            this.blueprint = blueprint;
            this.playerCount = playerCount;
            this.size = size;
            this.layouts = layouts;
            this.customWinText = customWinText;
            this.customLoseText = customLoseText;
            this.gameConfig = gameConfig;
            this.hostileRestrictions = hostileRestrictions;
            this.competitiveGroupedRegions = competitiveGroupedRegions;
            this.atmosphereConditions = atmosphereConditions;
            this.musicTypes = musicTypes;
            this.fightOrFlightFleeingEnabled = fightOrFlightFleeingEnabled;
            this.fightOrFlightJoiningEnabled = fightOrFlightJoiningEnabled;
            this.modServiceIdentifier = modServiceIdentifier;
            this.latestRegisteredVersion = latestRegisteredVersion;
        }
    }

    [CreateAssetMenu(fileName = "RandomMapGeneratorLayoutManifest", menuName = "Commanders/Random Map Generator Layout Manifest")]
    public class RandomMapGeneratorLayoutManifest : ScriptableObject, IRandomMapGeneratorLayoutManifest
    {
        /// <summary>
        /// Merged view keyed by identifier. It is rebuilt from scratch by Refresh, so it should not
        /// be edited directly.
        /// </summary>
        private Dictionary<string, IRandomMapGeneratorLayout> _allLayouts = new();
        /// <summary>
        /// Mod and remote layouts are kept apart from the merged view so that ClearMods and
        /// ClearRemotes can drop one source without touching the other.
        /// </summary>
        private Dictionary<string, IRandomMapGeneratorLayout> _modLayouts = new();
        private Dictionary<string, IRandomMapGeneratorLayout> _remoteLayouts = new();
        [SerializeField] private TextAsset[] _localLayoutJsons;

        private IRandomMapGeneratorLayout _defaultLayout;

        /// <summary>
        /// Set by every add or clear call and reset at the end of Refresh.
        /// </summary>
        private bool _isDirty;

        public IEnumerable<IRandomMapGeneratorLayout> GetAll()
        {
            Refresh();
            // Disabled layouts stay in the cache but are hidden here.
            return _allLayouts.Values.Where(x => x.enabled);
        }

        public IRandomMapGeneratorLayout GetByName(string layoutName)
        {
            // An empty name returns the default without triggering a rebuild.
            if (string.IsNullOrEmpty(layoutName))
            {
                return _defaultLayout;
            }
            
            Refresh();
            if (_allLayouts.TryGetValue(layoutName, out IRandomMapGeneratorLayout result))
            {
                if (!result.enabled)
                {
                    return _defaultLayout;
                }

                return result;
            }

            // An unknown name and a disabled layout both fall back to the same default, so callers
            // cannot tell the two cases apart from the result.
            return _defaultLayout;
        }

        void Refresh()
        {
            // The rebuild is skipped only when the cache is non-empty and clean, so an empty
            // result is rebuilt on every call.
            if (_allLayouts != null &&
                _allLayouts.Count > 0 &&
                !_isDirty)
            {
                return;
            }

            if (_allLayouts == null)
            {
                _allLayouts = new Dictionary<string, IRandomMapGeneratorLayout>();
            }

            _allLayouts.Clear();

            // Sources are merged in the order local, remote, mod. On equal versions the later
            // source overwrites, so a mod layout at the same version as a local one replaces it.
            foreach (TextAsset localLayoutJson in _localLayoutJsons)
            {
                if (RandomMapGeneratorLayoutResolver.Resolve(localLayoutJson.name, localLayoutJson.text, true, null, string.Empty, out IRandomMapGeneratorLayout result, out string returnMessage))
                {
                    AddOrOverwriteLayout(result);
                }
                else
                {
                    // A local asset that fails to resolve throws the resolver's message and stops
                    // the rebuild.
                    throw new System.Exception( $"Unable to load random map generator layout called: {localLayoutJson.name}\n{returnMessage}");
                }
            }

            foreach (KeyValuePair<string, IRandomMapGeneratorLayout> remoteLayout in _remoteLayouts)
            {
                AddOrOverwriteLayout(remoteLayout.Value);
            }

            foreach (KeyValuePair<string, IRandomMapGeneratorLayout> modLayout in _modLayouts)
            {
                AddOrOverwriteLayout(modLayout.Value);
            }

            _isDirty = false;
        }

        void AddOrOverwriteLayout(IRandomMapGeneratorLayout layout)
        {
            if (_allLayouts.ContainsKey(layout.identifier))
            {
                IRandomMapGeneratorLayout current = _allLayouts[layout.identifier];
                // An incoming layout is dropped only when its version is strictly lower. For
                // example, with local 1.2.0 already stored, a mod at 1.1.0 is ignored, while a mod
                // at 1.2.0 or 2.0.0 replaces it.
                if (layout.version.CompareTo(current.version) == -1)
                {
                    return;
                }
                
                _allLayouts[layout.identifier] = layout;
            }
            else
            {
                // Only the first layout seen for an identifier takes this branch; later ones go
                // through the version check above.
                _allLayouts.Add(layout.identifier, layout);
            }
        }
        
        public void ClearMods()
        {
            _modLayouts.Clear();
            _isDirty = true;
        }

        public bool AddFromMod(string modName, string identifier, string json, string modServiceIdentifier, string latestVersion, out string errorMessage)
        {
            // Unlike local and remote layouts, the mod path passes false, the mod service
            // identifier and the latest version to the resolver. The stored identifier comes from
            // the resolved result, not from the argument.
            if (RandomMapGeneratorLayoutResolver.Resolve(identifier, json, false, modServiceIdentifier, latestVersion, out IRandomMapGeneratorLayout result, out errorMessage))
            {
                // An identifier already added from a mod is rejected, and then the
                // set is not marked dirty. The same identifier may still appear in a local or
                // remote layout, where the version rule decides.
                if (_modLayouts.TryAdd(result.identifier, result))
                {
                    _isDirty = true;
                    return true;
                }

                errorMessage = $"A layout with identifier {result.identifier} was already added from a mod";
            }

            // Both a resolve failure and a duplicate mod identifier reach this log and return
            // false with errorMessage set.
            Debug.LogError($"Unable to resolve Random Map Generator Layout with identifier {identifier} from mod {modName}: {errorMessage}");
            return false;
        }

        public void ClearRemotes()
        {
            _remoteLayouts.Clear();
            _isDirty = true;
        }
        
        public bool AddFromRemote(string identifier, string json, out string errorMessage)
        {
            // Dictionary.Add throws an ArgumentException if a remote layout with the same resolved
            // identifier was already added since the last ClearRemotes.
            if (RandomMapGeneratorLayoutResolver.Resolve(identifier, json, true, null, string.Empty, out IRandomMapGeneratorLayout result, out errorMessage))
            {
                _remoteLayouts.Add(result.identifier, result);
                _isDirty = true;
                return true;
            }

            // On failure the remote set and the dirty flag are left unchanged.
            Debug.LogError($"Unable to resolve Random Map Generator Layout with identifier {identifier} from remote: {errorMessage}");
            return false;
        }
}
}
