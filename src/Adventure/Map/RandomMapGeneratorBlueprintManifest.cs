/*
 * Merges blueprints from three sources into one table keyed by name: JSON assets set in the
 * editor, blueprints added from remote data, and blueprints added from mods. Adds and clears only
 * write the source tables and mark the merge dirty; the next GetAll or GetByName rebuilds it. The
 * rebuild goes local, then remote, then mod, so when versions are equal the later source wins.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// Holds the bundled, remote and mod blueprints by name; a later source replaces an earlier one
    /// of the same name unless its version is older.
    /// </summary>
    [CreateAssetMenu(fileName = "RandomMapGeneratorBlueprintManifest", menuName = "Commanders/Random Map Generator Blueprint Manifest")]
    public class RandomMapGeneratorBlueprintManifest : ScriptableObject, IRandomMapGeneratorBlueprintManifest
    {
        private const string DefaultBlueprintName = "default";

        private Dictionary<string, IRandomMapGeneratorBlueprint> _allBlueprints = new();
        private Dictionary<string, IRandomMapGeneratorBlueprint> _modBlueprints = new();
        private Dictionary<string, IRandomMapGeneratorBlueprint> _remoteBlueprints = new();
        [SerializeField] private TextAsset[] _localBlueprintJsons;

        /// <summary>
        /// Every add or clear of a mod or remote blueprint sets this, even a clear that removes
        /// nothing; Refresh resets it when it finishes.
        /// </summary>
        private bool _isDirty;

        public IEnumerable<IRandomMapGeneratorBlueprint> GetAll()
        {
            Refresh();
            return _allBlueprints.Values.Where(x => x.enabled);
        }

        /// <summary>
        /// An unknown or disabled name gives the default blueprint, or null when there is none.
        /// </summary>
        public IRandomMapGeneratorBlueprint GetByName(string name)
        {
            Refresh();
            if (!string.IsNullOrEmpty(name) && _allBlueprints.TryGetValue(name, out var result) && result.enabled)
            {
                return result;
            }

            // The fallback comes back without any check of enabled, and the name lookup is
            // case-sensitive.
            return _allBlueprints.TryGetValue(DefaultBlueprintName, out var fallback) ? fallback : null;
        }

        private void Refresh()
        {
            // An empty merged table also forces a rebuild, so with no blueprints at all every call
            // parses the local JSON again.
            if (_allBlueprints.Count > 0 && !_isDirty)
            {
                return;
            }

            _allBlueprints.Clear();
            foreach (TextAsset localBlueprintJson in _localBlueprintJsons ?? new TextAsset[0])
            {
                if (!RandomMapGeneratorBlueprintResolver.Resolve(localBlueprintJson.name, localBlueprintJson.text, out var result, out string errorMessage))
                {
                    // A local asset that fails to resolve throws and names the asset, whereas mod
                    // and remote input is only logged and refused.
                    throw new System.Exception($"Unable to load random map generator blueprint called: {localBlueprintJson.name}\n{errorMessage}");
                }

                AddOrOverwrite(result);
            }

            foreach (var remoteBlueprint in _remoteBlueprints.Values)
            {
                AddOrOverwrite(remoteBlueprint);
            }

            foreach (var modBlueprint in _modBlueprints.Values)
            {
                AddOrOverwrite(modBlueprint);
            }

            _isDirty = false;
        }

        private void AddOrOverwrite(IRandomMapGeneratorBlueprint blueprint)
        {
            // Only a strictly older version is skipped. If local "default" is 1.2, a mod copy at
            // 1.1 is ignored, while a mod copy at 1.2 or 1.3 replaces it.
            if (_allBlueprints.TryGetValue(blueprint.name, out var current) && blueprint.version.CompareTo(current.version) < 0)
            {
                return;
            }

            _allBlueprints[blueprint.name] = blueprint;
        }

        public void ClearMods()
        {
            _modBlueprints.Clear();
            _isDirty = true;
        }

        public bool AddFromMod(string modName, string fileName, string json, out string errorMessage)
        {
            if (RandomMapGeneratorBlueprintResolver.Resolve(fileName, json, out var result, out errorMessage))
            {
                // Keyed by the blueprint's own name, not its file name; a second mod blueprint
                // with the same name replaces the first here, whatever its version.
                _modBlueprints[result.name] = result;
                _isDirty = true;
                return true;
            }

            Debug.LogError($"Unable to resolve Random Map Generator Blueprint {fileName} from mod {modName}: {errorMessage}");
            return false;
        }

        public void ClearRemotes()
        {
            _remoteBlueprints.Clear();
            _isDirty = true;
        }

        public bool AddFromRemote(string identifier, string json, out string errorMessage)
        {
            if (RandomMapGeneratorBlueprintResolver.Resolve(identifier, json, out var result, out errorMessage))
            {
                // As with mods, keyed by the resolved name, and a repeated name is replaced
                // outright.
                _remoteBlueprints[result.name] = result;
                _isDirty = true;
                return true;
            }

            Debug.LogError($"Unable to resolve Random Map Generator Blueprint with identifier {identifier} from remote: {errorMessage}");
            return false;
        }
    }
}
