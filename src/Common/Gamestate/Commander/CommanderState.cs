/*
 * Holds the serializable runtime state of a single commander: its identity, team, map position,
 * skills, stats, AI state, movement budget, essence wallet and bacteria data. Most members are
 * plain properties over serialized fields. A few derive their values, such as Level from
 * experience and MovesLeft from movement minus moves taken. Moving into or out of the Dead state
 * clears the destination and raises OnEnableStateChanged, which is how listeners learn that a
 * commander became enabled or disabled. Bacteria information queries are forwarded to an embedded
 * collector, and the two faction-index properties migrate a legacy single faction field when they
 * are first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate.Commander
{
    /// <summary>
    /// Implements the commander state interface together with the bacteria owner and collector
    /// interfaces, so one object carries both the game state and the bacteria bookkeeping.
    /// </summary>
    [Serializable]
    public class CommanderState : ICommanderState, IBacteriaOwner, IBacteriaInformationCollector
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only through Id.
        /// </summary>
        [SerializeField] int _id;

        [SerializeField] int _birthNumber;

        [SerializeField] CommanderInternalState _internalState;

        [SerializeField] int _teamId;

        [SerializeField] Vector2Int _position;

        [SerializeField] List<BacteriaReference> _bacterias = new List<BacteriaReference>();

        /// <summary>
        /// Never returns null: if the serialized _destination field is null, a new
        /// CommanderDestination is created and stored before it is returned.
        /// </summary>
        public ICommanderDestination Destination
        {
            get
            {
                if (_destination == null)
                {
                    _destination = new CommanderDestination();
                }

                return _destination;
            }
        }

        [SerializeField] CommanderReference _reference;


        [SerializeField] int[] _spellbookQuickbar = Array.Empty<int>();
        [SerializeField] int _unspentSkillPoints;
        [SerializeField] List<SkillReference> _skills = new List<SkillReference>();

        [SerializeField] CommanderStats _stats = new CommanderStats();
        [SerializeField] CommanderAiState _aiState = new CommanderAiState();

        [SerializeField, HideInInspector] int _turnsEndedAsDead = -1;

        /// <summary>
        /// Legacy faction index. TransferObsoleteFactionField moves any value above zero into the
        /// two newer faction fields and then sets this field to -1.
        /// </summary>
        [SerializeField, HideInInspector]
        [Obsolete("Use DefinitionFactionIndex or TeamFactionIndex instead")]
        int _faction = -1;

        [SerializeField] CommanderTriggerData[] _commanderTriggers = Array.Empty<CommanderTriggerData>();

        [SerializeField, HideInInspector] string _encounterName = ""; // Name for tracking of encounter done by this commander

        [SerializeField] string _wantedBattleMap;

        /// <summary>
        /// The setter casts to List&lt;BacteriaReference&gt;, so assigning any other IList
        /// implementation throws InvalidCastException. BacteriaModifiers and Stats follow the same
        /// rule for their own concrete types.
        /// </summary>
        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            set => _bacterias = (List<BacteriaReference>)value;
        }

        [SerializeField] int _parentMapEntityId = -1;

        [SerializeField] string _mapEditorIdentifier = string.Empty;

        /// <summary>
        /// Not marked SerializeField, so Unity does not save these modifiers with the state, and
        /// the list starts empty.
        /// </summary>
        List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();
        
        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>)value;
        }

        public int TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }

        public CommanderReference Reference
        {
            get => _reference;
            set => _reference = value;
        }

        [SerializeField, UnityEngine.HideInInspector]
        SongsOfConquest.ArtworkDirection _artworkDirection;

        [SerializeField] CommanderDestination _destination = new CommanderDestination();

        [SerializeField, HideInInspector] BattleSurroundingReference _battleSurrounding;
        [SerializeField] bool _wasCreatedFromRandomReference;

        public bool WasCreatedFromRandomReference
        {
            get => _wasCreatedFromRandomReference;
            set => _wasCreatedFromRandomReference = value;
        }

        /// <summary>
        /// The statuses live inside the stats object, so assigning a new Stats also changes what
        /// this property returns.
        /// </summary>
        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _stats.Statuses;
            set => _stats.Statuses = value;
        }

        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        WielderVaultSettings wielderVaultSettings;

        [SerializeField] int _storedBuildingId = -1;

        [SerializeField] EssenceWallet _essenceWallet;

        [SerializeField] int _spellsCastDuringCurrentTroop;
        [SerializeField] int _spellsCastDuringCurrentBattleRound;

        [SerializeField, HideInInspector] int _hostileJoiningTeam = -1;
        [SerializeField] bool _disablesWithdraw;
        [SerializeField] int[] _alwaysFightTeams = Array.Empty<int>();
        [SerializeField] int[] _alwaysJoinTeams = Array.Empty<int>();
        [SerializeField] BacteriaInformationCollector _bacteriaInformationCollector = new BacteriaInformationCollector();

        /// <summary>
        /// Only the id and birth number are set here. Every other field keeps its initializer value
        /// until it is assigned or deserialized.
        /// </summary>
        public CommanderState(int id, int birthNumber = 0)
        {
            _id = id;
            _birthNumber = birthNumber;
        }

        [SerializeField, HideInInspector] int _definitionFactionIndex = 0;

        /// <summary>
        /// Reading either faction index first runs the legacy migration. Writing either one sets
        /// _faction to -1, so a later read cannot overwrite the value just written with the old
        /// one.
        /// </summary>
        public int DefinitionFactionIndex
        {
            get
            {
                TransferObsoleteFactionField();
                return _definitionFactionIndex;
            }
            set
            {
                _definitionFactionIndex = value;
                _faction = -1;
            }
        }

        [SerializeField, HideInInspector] int _teamFactionIndex = 0;

        public int TeamFactionIndex
        {
            get
            {
                TransferObsoleteFactionField();
                return _teamFactionIndex;
            }
            set
            {
                _teamFactionIndex = value;
                _faction = -1;
            }
        }

        public string EncounterName
        {
            get => _encounterName;
            set => _encounterName = value;
        }

        public BattleSurroundingReference BattleSurrounding
        {
            get => _battleSurrounding;
            set => _battleSurrounding = value;
        }

        /// <summary>
        /// Recomputed on every read from the current experience, so it always follows
        /// Stats.Experience.
        /// </summary>
        public int Level => CommanderLevelUtility.GetLevelFromExperience(Stats.Experience);

        public CommanderInternalState InternalState
        {
            get => _internalState;
            set
            {
                // True only when the Dead boundary is crossed, either from another state to Dead
                // or from Dead to another state. Assigning the same value, or switching between
                // two non-Dead states, updates the field with no side effects.
                var enabledChanged = _internalState != value && (_internalState == CommanderInternalState.Dead || value == CommanderInternalState.Dead);
                _internalState = value;
                if (enabledChanged)
                {
                    // A commander that dies or revives drops its pending destination before
                    // listeners receive the new IsEnabled value.
                    Destination.HasDestination = false;
                    OnEnableStateChanged.SafeInvoke(IsEnabled);
                }
            }
        }

        public bool IsAlive => _internalState != CommanderInternalState.Dead;
        public Vector2Int Position
        {
            get => _position;
            set => _position = value;
        }

        public int UnspentSkillPoints
        {
            get => _unspentSkillPoints;
            set => _unspentSkillPoints = value;
        }

        public int[] SpellbookQuickbar
        {
            get => _spellbookQuickbar;
            set => _spellbookQuickbar = value;
        }

        public List<SkillReference> Skills
        {
            get => _skills;
            set => _skills = value;
        }

        public int Id => _id;

        public ICommanderStats Stats
        {
            get => _stats;
            set => _stats = (CommanderStats)value;
        }

        public int StoredBuildingId
        {
            get => _storedBuildingId;
            set => _storedBuildingId = value;
        }

        public ICommanderAiState Ai => _aiState;
        /// <summary>
        /// Uses the current movement value, including any modifiers, minus the moves already taken,
        /// and never goes below zero. For example, movement 5 with 2 taken gives 3, and movement 5
        /// with 6.5 taken gives 0.
        /// </summary>
        public float MovesLeft => Mathf.Max(0, _stats.Movement.GetValue() - MovesTaken);

        public IEssenceWallet EssenceWallet
        {
            get => _essenceWallet;
            set => _essenceWallet = (EssenceWallet)value;
        }

        public int SpellsCastDuringCurrentTroop
        {
            get => _spellsCastDuringCurrentTroop;
            set => _spellsCastDuringCurrentTroop = value;
        }
        public int SpellsCastDuringCurrentBattleRound
        {
            get => _spellsCastDuringCurrentBattleRound;
            set => _spellsCastDuringCurrentBattleRound = value;
        }

        [SerializeField, HideInInspector] float _movesTaken;

        public float MovesTaken
        {
            get => _movesTaken;
            set => _movesTaken = value;
        }

        /// <summary>
        /// Enabled means exactly alive, and this is the value passed to OnEnableStateChanged.
        /// </summary>
        public bool IsEnabled => IsAlive;

        public string WantedBattleMap
        {
            get => _wantedBattleMap;
            set => _wantedBattleMap = value;
        }

        public CommanderTriggerData[] Triggers
        {
            get => _commanderTriggers;
            set => _commanderTriggers = value;
        }

        public ArtworkDirection ArtworkDirection
        {
            get => _artworkDirection;
            set => _artworkDirection = value;
        }

        public float GetCalculatedXpMultiplier()
        {
            // Treats XpMultiplier as a percentage bonus. A value of 25 gives 1 + 25 * 0.01 = 1.25,
            // and a value of 0 gives 1.
            return 1 + this.Stats.XpMultiplier.GetValue() * 0.01f;
        }

        public WielderVaultSettings WielderVaultSettings
        {
            get => wielderVaultSettings;
            set => wielderVaultSettings = value;
        }

        public int BirthNumber => _birthNumber;

        public int ParentMapEntityId
        {
            get => _parentMapEntityId;
            set => _parentMapEntityId = value;
        }

        public string MapEditorIdentifier
        {
            get => _mapEditorIdentifier;
            set => _mapEditorIdentifier = value;
        }

        public int TurnsEndedAsDead
        {
            get => _turnsEndedAsDead;
            set => _turnsEndedAsDead = value;
        }

        public int NeutralHostileJoiningTeam
        {
            get => _hostileJoiningTeam;
            set => _hostileJoiningTeam = value;
        }

        /// <summary>
        /// Linear search of the array stored by SetAlwaysFightTeams. WillAlwaysJoinTeam works the
        /// same way on the join list.
        /// </summary>
        public bool WillAlwaysFightTeam(int teamId) =>
            _alwaysFightTeams.Contains(teamId);

        public bool WillAlwaysJoinTeam(int teamId) =>
            _alwaysJoinTeams.Contains(teamId);

        public bool DisablesWithdraw
        {
            get => _disablesWithdraw;
            set => _disablesWithdraw = value;
        }

        public void SetAlwaysFightTeams(IEnumerable<int> teams)
        {
            // Negative ids are dropped before the array is stored, so {-1, 2, 3} becomes [2, 3].
            // ToArray copies the filtered ids, so later changes to the source sequence are not
            // seen here.
            _alwaysFightTeams = teams.Where(i => i > -1).ToArray();
        }

        public void SetAlwaysJoinTeams(IEnumerable<int> teams)
        {
            _alwaysJoinTeams = teams.Where(i => i > -1).ToArray();
        }

        public Action<bool> OnEnableStateChanged { get; set; }

        /// <summary>
        /// Clears the modifiers on the stats first, then the modifiers tracked by the information
        /// collector.
        /// </summary>
        public void PurgeBacteriaModifiers()
        {
            _stats.PurgeModifiableStats();

            _bacteriaInformationCollector.PurgeBacteriaModifiers();
        }

        /// <summary>
        /// Always false for commanders.
        /// </summary>
        public bool FreeInteraction => false;

        [SerializeField] BattleMusic _battleMusic;
        public BattleMusic BattleMusic
        {
            get => _battleMusic;
            set => _battleMusic = value;
        }

        /// <summary>
        /// This method, the two Collect methods below and GetCalculatedTroopSize pass straight
        /// through to _bacteriaInformationCollector, which holds the actual rules.
        /// </summary>
        public bool CanCollectInformation(IBacteriaModifier modifier)
        {
            return _bacteriaInformationCollector.CanCollectInformation(modifier);
        }
        public bool CollectApplyInformation(IBacteriaModifier modifier)
        {
            return _bacteriaInformationCollector.CollectApplyInformation(modifier);
        }
        public bool CollectRemoveInformation(IBacteriaModifier modifier)
        {
            return _bacteriaInformationCollector.CollectRemoveInformation(modifier);
        }
        public int GetCalculatedTroopSize(SongsOfConquest.Common.Gamestate.Unit.IUnitDefinition unitDefinition, TroopReference reference)
        {
            return _bacteriaInformationCollector.GetCalculatedTroopSize(unitDefinition, reference);
        }

        /// <summary>
        /// Runs on every faction read but acts only when _faction is above zero. It logs a warning,
        /// copies that value into both faction fields, and resets _faction to -1 so later reads
        /// skip the migration.
        /// </summary>
        void TransferObsoleteFactionField()
        {
            if (_faction > 0)
            {
                Debug.LogWarning($"Found old faction index in Commander:{this._id}. Migrating index {this._faction} to new fields {nameof(_definitionFactionIndex)} & {nameof(_teamFactionIndex)}");
                this._definitionFactionIndex = this._faction;
                this._teamFactionIndex = this._faction;
                this._faction = -1;
            }
        }
    }
}
