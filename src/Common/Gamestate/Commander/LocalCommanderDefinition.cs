/*
 * Editor-created asset that holds one commander's authored data (faction, class, stats, skills,
 * units, portraits, prefab and effects) and exposes it through ICommanderDefinition. Text keys and
 * audio keys are built from the faction enum name and the asset name with "Definition" removed.
 * Each loader wraps an already-assigned reference in an Async that is complete when returned.
 * SetupInternally can later overwrite the faction and prefab and stamp the faction index onto
 * every unit reference.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Commander
{
    [CreateAssetMenu(fileName = "CommanderDefinition", menuName = "Commanders/Commander Definition")]
    public class LocalCommanderDefinition : ManifestableObject, ICommanderDefinition
    {
        [SerializeField] FactionTypes _faction;
        [SerializeField] private CommanderClassType _class = CommanderClassType.Warden;
        [SerializeField] RaceType _race = default;
        [Tooltip("The intended usage type for the commander")]
        [SerializeField] private CommanderUsageType _usageType = CommanderUsageType.Standard;
        [SerializeField] private bool _selectableInTheLevelEditor = true;
        [SerializeField] private bool _visibleInCodex = true;
        [SerializeField] Cost _cost;

        [SerializeField] SkillPoolTypes _skillPool = SkillPoolTypes.Custom;
        [SerializeField] private Bacterias.SerializableBacteriaDef[] _specializations = new Bacterias.SerializableBacteriaDef[0];
        [SerializeField] private CommanderStats _stats = default;
        [SerializeField] List<SkillReference> _skills = new List<SkillReference>();
        [SerializeField] private bool _canGenerateZombies;
        [Space]
        [SerializeField] private CommanderStats _battleOnlyStats = default;
        [SerializeField] List<SkillReference> _battleOnlySkills = new List<SkillReference>();
        [Space]
        [SerializeField] TroopReference[] _units = default;

        [SerializeField] List<AbstractActionProvider> _actionProviders = new List<AbstractActionProvider>();

        [Space]
        [SerializeField] Sprite _portrait = default;
        [SerializeField] Sprite _portraitScared = default;
        [SerializeField] Vector2 _portraitPivotOffset = Vector2.zero;

        [SerializeField] Sprite _icon = default;

        [SerializeField] Sprite _fullBodySketch = default;

        [SerializeField] public GameObject _prefab;
        [SerializeField] AdventureSpecialEffectType _spawnEffect = AdventureSpecialEffectType.CommanderSpawn;
        [SerializeField] AdventureSpecialEffectType _deathEffect = AdventureSpecialEffectType.CommanderDeath;


        /// <summary>
        /// Replace removes every occurrence of "Definition" anywhere in the asset name, so an asset
        /// named "ScoutDefinition" gives "Scout". The result feeds all localization and audio keys
        /// below.
        /// </summary>
        public string UniqueName => name.Replace("Definition", string.Empty);

        /// <summary>
        /// Each key has the form "&lt;faction enum name&gt;/&lt;UniqueName&gt;/&lt;suffix&gt;". For
        /// example, a faction value named Forest with the asset "ScoutDefinition" gives
        /// "Forest/Scout/Name".
        /// </summary>
        public string NameKey          => _faction.ToString()    + "/" + UniqueName + "/Name";
        public string ShortNameKey     => _faction.ToString()    + "/" + UniqueName + "/ShortName";
        public string DescriptionKey   => _faction.ToString()    + "/" + UniqueName + "/Description";
        public string TitleKey         => _faction.ToString()    + "/" + UniqueName + "/Title";
        public string Race             => _race.ToString();
        /// <summary>
        /// Builds "&lt;UniqueName&gt;_&lt;key&gt;", so "ScoutDefinition" with "Death" gives
        /// "Scout_Death".
        /// </summary>
        public string CreateAudioKey(string key) => UniqueName + "_" + key;
        public Cost Cost => _cost;

        public SkillPoolTypes SkillPool => _skillPool;

        public Bacterias.SerializableBacteriaDef[] Specializations => _specializations;

        /// <summary>
        /// ToArray copies the list on every call, so callers can change the returned array without
        /// touching the asset's list.
        /// </summary>
        public SkillReference[] Skills => _skills.ToArray();
        public SkillReference[] BattleOnlySkills => _battleOnlySkills.ToArray();
        public int FactionIndex => (int) _faction;
        public ICommanderStats Stats => _stats;
        public ICommanderStats BattleOnlyStats => _battleOnlyStats;

        /// <summary>
        /// Returns the serialized array itself rather than a copy, so writes to its elements change
        /// this asset's data.
        /// </summary>
        public TroopReference[] Units => _units;

        public CommanderUsageType Usage => _usageType;

        /// <summary>
        /// Builds a new list on every call. Cast throws InvalidCastException if any assigned
        /// provider does not implement IScriptableObjectActionProvider.
        /// </summary>
        public List<IScriptableObjectActionProvider> ActionProviders => _actionProviders.Cast<IScriptableObjectActionProvider>().ToList();

        public CommanderClassType Class => _class;

        public bool ShowInCodex => _visibleInCodex;

        public Async<Sprite> LoadPortrait(CommanderPortraitType type = CommanderPortraitType.Default)
        {
            // If the requested portrait is unassigned, this falls back to the default portrait. A
            // commander without a scared sprite therefore shows its normal one.
            return Async<Sprite>.MakePrecompleted(GetPortrait(type) ?? _portrait);
        }

        /// <summary>
        /// Only Scared selects the alternate sprite. Every other portrait type gets the default
        /// one.
        /// </summary>
        private Sprite GetPortrait(CommanderPortraitType type)
        {
            if (type == CommanderPortraitType.Scared)
            {
                return _portraitScared;
            }

            return _portrait;
        }

        public Vector2 PortraitPivotOffset => _portraitPivotOffset;
        public Sprite Icon => _icon;

        public Async<Sprite> LoadFullBodySketch()
        {
            return Async<Sprite>.MakePrecompleted(_fullBodySketch);
        }

        /// <summary>
        /// When no prefab is set, the result completes with null instead of calling Instantiate
        /// with no original. Otherwise a new instance is created on each call.
        /// </summary>
        public Async<GameObject> InstantiatePrefab()
        {
            if (_prefab == null)
            {
                return Async<GameObject>.MakePrecompleted(null);
            }
            return Async<GameObject>.MakePrecompleted(Instantiate(_prefab));
        }

        public AdventureSpecialEffectType SpawnEffect => _spawnEffect;
        public AdventureSpecialEffectType DeathEffect => _deathEffect;

        public bool SelectableInTheLevelEditor => _selectableInTheLevelEditor;
        public bool CanGenerateZombies => _canGenerateZombies;

        public bool IsMod => false;

        /// <summary>
        /// This asset supplies no custom audio, so every request completes immediately with null.
        /// </summary>
        public Async<AudioClip> LoadCustomAudio(CommanderCustomAudio type)
        {
            return Async<AudioClip>.MakePrecompleted(null);
        }

        /// <summary>
        /// Casts factionIndex to FactionTypes with no range check, which also changes every key
        /// derived from the faction. Each unit is read into a local, updated, and written back into
        /// the array. The write-back is what keeps the new FactionIndex if TroopReference is a
        /// value type. A null unit array is left alone.
        /// </summary>
        public void SetupInternally(int factionIndex, GameObject prefab)
        {
            _faction = (FactionTypes)factionIndex;
            _prefab = prefab;
            if (_units != null)
            {
                for (int i = 0; i < _units.Length; i++)
                {
                    TroopReference unit = _units[i];
                    unit.FactionIndex = factionIndex;
                    _units[i] = unit;
                }
            }
        }
    }
}
