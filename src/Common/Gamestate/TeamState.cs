/*
 * Holds one team's serializable game state: identity, AI settings, colours, faction, resources,
 * statistics, stats, statuses and the ids of teams it has non-aggression pacts with. Most members
 * are plain accessors over [SerializeField] fields, so the object round-trips through Unity
 * serialization as a unit. Modifier work is forwarded to an embedded BacteriaInformationCollector:
 * checking, applying and removing modifier information, and troop-size calculation.
 * PurgeBacteriaModifiers also resets the team's TeamStats wrappers. IsAlive is the one setter that
 * raises an event, reporting the new enabled state to OnEnableStateChanged listeners.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Lobby;
using UnityEngine;
using UnityEngine.Assertions;
using Fennelia.Utilities;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Common.Gamestate
{
    [System.Serializable]
    public class TeamState : ITeamState, IBacteriaOwner, IBacteriaInformationCollector
    {
        /// <summary>
        /// Stores the given identity and appearance values, while AI mode, difficulty and the
        /// sub-state objects keep their field defaults. A null or empty name falls back to a
        /// generated one; for example, id 3 with no name gives "Player 3".
        /// </summary>
        public TeamState(int id, ColorCollection teamColorCollection, int teamColorIndex, int factionIndex, string name = "")
        {
            _teamID = id;
            _teamColorCollection = teamColorCollection;
            _teamColorIndex = teamColorIndex;
            _factionIndex = factionIndex;
            _name = !string.IsNullOrEmpty(name) ? name : $"Player {_teamID}";
        }

        [SerializeField]
        private int _teamID;
        [SerializeField]
        private AiMode _aiMode;
        [SerializeField]
        private AiDifficulty _aiDifficulty;
        [SerializeField]
        private ColorCollection _teamColorCollection;
        [SerializeField]
        private int _teamColorIndex;
        [SerializeField]
        private int _factionIndex;
        [SerializeField]
        private string _name;
        [SerializeField]
        private int _lastUsedWielderId;

        /// <summary>
        /// Teams start alive, so a freshly built team is also enabled.
        /// </summary>
        [SerializeField] private bool _isAlive = true;
        [SerializeField] private List<BacteriaReference> _bacterias = new List<BacteriaReference>();
        [SerializeField] private TeamResourcesState _resources = new TeamResourcesState();
        [SerializeField] private TeamStatisticsState _statistics = new TeamStatisticsState();
        [SerializeField] private TeamStats _stats = new TeamStats();
        [SerializeField] private TeamAiState _aiState = new TeamAiState();
        /// <summary>
        /// Starts at -1 and stays there until assigned through
        /// RoundWhenLostAbilityToPurchaseCommander; hidden from the inspector but still serialized.
        /// </summary>
        [SerializeField][HideInInspector] private int _roundWhenLostAbilityToPurchaseCommander = -1;
        [SerializeField] private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();
        [SerializeField] private BacteriaInformationCollector _bacteriaInformationCollector = new BacteriaInformationCollector();
        /// <summary>
        /// Starts at -1 until LastOpponentClientId is assigned.
        /// </summary>
        [SerializeField] private int _lastOpponentClientId = -1;
        [SerializeField]
        private LobbyPlayerSettings _playerSettings = new LobbyPlayerSettings();
        [SerializeField]
        private List<int> _nonAggressionPacts = new List<int>();
        /// <summary>
        /// Private and without SerializeField, so Unity does not persist this list with the rest of
        /// the team state.
        /// </summary>
        private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();
        public LobbyPlayerSettings PlayerSettings
        {
            get => _playerSettings;
            set => _playerSettings = value;
        }
        public int Id => _teamID;

        /// <summary>
        /// Returns the stored name, which the constructor has already replaced with the generated
        /// fallback when none was given.
        /// </summary>
        public string StoredName => _name;
        
        /// <summary>
        /// The setter casts to List&lt;BacteriaReference&gt;, so any other IList implementation
        /// throws InvalidCastException while null passes the cast. The same holds for the other
        /// casting setters in this class.
        /// </summary>
        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            set => _bacterias = (List<BacteriaReference>) value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>) value;
        }

        public AiMode AiMode
        {
            get => _aiMode;
            set => _aiMode = value;
        }

        public AiDifficulty AiDifficulty
        {
            get => _aiDifficulty;
            set => _aiDifficulty = value;
        }

        public ITeamResourcesState Resources
        {
            get => _resources;
            set => _resources = (TeamResourcesState) value;
        }

        public ITeamStatisticsState Statistics => _statistics;

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _statuses;
            set => _statuses = (List<BacteriaOwnerStatus>) value;
        }

        public int FactionIndex => _factionIndex;

        public ITeamStats Stats
        {
            get => _stats;
            set => _stats = (TeamStats) value;
        }

        /// <summary>
        /// Enabled is defined purely as being alive, so the IsAlive setter is the only place an
        /// enable-state change is reported.
        /// </summary>
        public bool IsEnabled => IsAlive;
        
        public Action<bool> OnEnableStateChanged { get; set; }

        /// <summary>
        /// Fixed at 1 for every team.
        /// </summary>
        public int Level => 1;

        public ITeamAiState Ai => _aiState;
        /// <summary>
        /// Exposes the live list, so code that adds to it directly skips the duplicate check in
        /// SetNonAggressionPactStatus.
        /// </summary>
        public List<int> NonAggressionPacts => _nonAggressionPacts;

        public ColorCollection Colors
        {
            get => _teamColorCollection;
            set => _teamColorCollection = value;
        }

        public int Color
        {
            get => _teamColorIndex;
            set => _teamColorIndex = value;
        }

        public int RoundWhenLostAbilityToPurchaseCommander
        {
            get => _roundWhenLostAbilityToPurchaseCommander;
            set => _roundWhenLostAbilityToPurchaseCommander = value;
        }

        public int LastOpponentClientId
        {
            get => _lastOpponentClientId;
            set => _lastOpponentClientId = value;
        }

        public bool IsAlive
        {
            get => _isAlive;
            set
            {
                // Compares before assigning so listeners hear only real changes; setting true on a
                // team that is already alive raises nothing.
                bool wasChanged = _isAlive != value;
                _isAlive = value;
                if (wasChanged) OnEnableStateChanged.SafeInvoke(IsEnabled);
            }
        }

        /// <summary>
        /// Clears modifier effects in two places: first the stat wrappers in TeamStats, then the
        /// collector's own modifier records.
        /// </summary>
        public void PurgeBacteriaModifiers()
        {
            _stats.PurgeModifiableStats();
            
            _bacteriaInformationCollector.PurgeBacteriaModifiers();
        }
        
        /// <summary>
        /// This and the next three methods forward straight to the embedded collector and return
        /// its answer unchanged.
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

        public int GetCalculatedTroopSize(IUnitDefinition unitDefinition, TroopReference reference)
        {
            return _bacteriaInformationCollector.GetCalculatedTroopSize(unitDefinition, reference);
        }

        /// <summary>
        /// Adding checks Contains first, so each team id appears at most once. Removing an id that
        /// is not listed leaves the list as it was, because List.Remove then just returns false.
        /// </summary>
        public void SetNonAggressionPactStatus(int otherTeamId, bool status)
        {
            if (status)
            {
                if(!_nonAggressionPacts.Contains(otherTeamId))
                    _nonAggressionPacts.Add(otherTeamId);
            }
            else
                _nonAggressionPacts.Remove(otherTeamId);
        }

        public int LastUsedWielderId
        {
            get => _lastUsedWielderId;
            set => _lastUsedWielderId = value;
        }
    }
}
