/*
 * Root state of one adventure game: teams, commanders, troops, artifacts, research, battles,
 * partnerships, level, AI, round data and an id counter. Game code works with the interface-typed
 * live lists. Unity serializes only the concrete-typed mirror lists, so OnBeforeSerialize copies
 * live to mirror and raises the id counter above every id in use, and OnAfterDeserialize copies
 * mirror to live and rebuilds the team-to-partnership index. The extension class resolves a
 * bacteria owner from an id plus a type, and checks whether any living team is in battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Level;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Objectives;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Triggers;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Economy;
using Fennelia.Utilities.Criteria;

namespace SongsOfConquest.Common.Gamestate.Global
{
    [Serializable]
    public class AdventureState : IAdventureState, ISerializationCallbackReceiver
    {
        [SerializeField] bool _isStarted;
        [SerializeField] int _highestID;
        [SerializeField] private GameMode _gameMode = GameMode.None;
        [SerializeField] private int _instanceRandomSeed;
        [SerializeField] private int _currentTurn;
        [SerializeField] private string _gameConfig;
        [SerializeField] int _playTimeInSeconds;
        [SerializeField] private int _loadCount;


        [SerializeField] private List<BacteriaReference> _bacterias = new List<BacteriaReference>();
        [SerializeField] private LevelState _level = new LevelState();

        [SerializeField] List<TeamState> _teamsSerializable = new List<TeamState>();
        [SerializeField] List<CommanderState> _commandersSerializable = new List<CommanderState>();
        [SerializeField] List<TroopState> _troopsSerializable = new List<TroopState>();
        [SerializeField] List<ArtifactState> _artifactsSerializable = new List<ArtifactState>();
        [SerializeField] List<ResearchState> _researchSerializable = new List<ResearchState>();
        [SerializeField] private List<BattleState> _battlesSerializable = new List<BattleState>();
        [SerializeField] List<PartnershipState> _partnershipsSerializable = new List<PartnershipState>();
        [SerializeField] List<SerializedTriggerContainer> _triggerContainers = new List<SerializedTriggerContainer>();
        [SerializeField] private IncomeRegistry _incomeRegistry = new IncomeRegistry();

        [SerializeField]
        private int _currentTeamId = -1;

        [SerializeField] private List<TeamObjective> _storyObjectives = new List<TeamObjective>();
        [SerializeField] private MapSettings _mapSettings = new MapSettings();
        [SerializeField] private AiAdventureState _aiState = new AiAdventureState();

        [SerializeField] private AdventureRound _roundData = new AdventureRound();
        [SerializeField]private List<GameCriteriaVariable> _gameCriteriaVariables = new List<GameCriteriaVariable>();


        /// <summary>
        /// Not marked SerializeField, so these modifiers, like _statuses below, are not written to
        /// or read from a save.
        /// </summary>
        private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();

        /// <summary>
        /// Live lists used by gameplay. They hold interface types and are filled from the
        /// serialized mirrors after loading.
        /// </summary>
        private readonly List<ITeamState> _teams = new List<ITeamState>();

        private readonly List<ICommanderState> _commanders = new List<ICommanderState>();

        private readonly List<ITroopState> _troops = new List<ITroopState>();

        private readonly List<IArtifactState> _artifacts = new List<IArtifactState>();

        private readonly List<IResearchState> _researchStates = new List<IResearchState>();
        private readonly List<IBattleState> _battles = new List<IBattleState>();

        private readonly List<IPartnershipState> _partnerships = new List<IPartnershipState>();
        /// <summary>
        /// Maps team id to partnership. It stays in step with _partnerships only when changes go
        /// through AddPartnership and ClearPartnerships, not when the Partnerships list is edited
        /// directly.
        /// </summary>
        private readonly Dictionary<int, IPartnershipState> _partnershipsByTeam = new Dictionary<int, IPartnershipState>();

        private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();

        public AdventureState()
        {
            // Casting the tick count to int keeps its low 32 bits in the default unchecked
            // context, so the seed may be negative. A loaded save overwrites it with the stored
            // value.
            _instanceRandomSeed = (int)DateTime.Now.Ticks;
        }

        public int Id => 0;

        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            // The value must actually be a List; any other IList implementation makes the cast
            // throw InvalidCastException. The same applies to BacteriaModifiers and Statuses.
            set => _bacterias = (List<BacteriaReference>)value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>)value;
        }

        public bool IsEnabled => true;
        public Action<bool> OnEnableStateChanged { get; set; }
        public Action OnDeserialized { get; set; }

        public bool IsStarted
        {
            get => _isStarted;
            set => _isStarted = value;
        }

        public ILevelState LevelState => _level;

        public IAiAdventureState Ai => _aiState;
        public List<ITeamState> Teams => _teams;

        /// <summary>
        /// First throws InvalidOperationException when no team reports itself as neutral.
        /// </summary>
        public ITeamState NeutralTeam => Teams.First(x => x.GetIsNeutral());

        public List<ICommanderState> Commanders => _commanders;

        public List<ITroopState> Troops => _troops;

        public List<IArtifactState> Artifacts => _artifacts;

        public List<IResearchState> ResearchStates => _researchStates;

        public List<IBattleState> Battles => _battles;

        public GameMode GameMode
        {
            get => _gameMode;
            set => _gameMode = value;
        }

        public int InstanceRandomSeed
        {
            get => _instanceRandomSeed;
            set => _instanceRandomSeed = value;
        }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get
            {
                return _statuses;
            }
            set
            {
                _statuses = (List<BacteriaOwnerStatus>)value;
            }
        }

        public IIncomeRegistry IncomeRegistry => _incomeRegistry;

        public int CurrentTurn
        {
            get
            {
                return _currentTurn;
            }
            set
            {
                _currentTurn = value;
            }
        }
        public int CurrentTeamId
        {
            get
            {
                return _currentTeamId;
            }
            set
            {
                _currentTeamId = value;
            }
        }

        public MapSettings MapSettings
        {
            get
            {
                return _mapSettings;
            }
            set
            {
                _mapSettings = value;
            }
        }

        public string GameConfig
        {
            get
            {
                return _gameConfig;
            }
            set
            {
                _gameConfig = value;
            }
        }

        public int Level => 1;

        public List<TeamObjective> AllStoryObjectives => _storyObjectives;


        public List<IPartnershipState> Partnerships => _partnerships;
        public AdventureRound RoundData
        {
            get => _roundData;
            set => _roundData = value;
        }

        public int PlaytimeInSeconds
        {
            get => _playTimeInSeconds;
            set => _playTimeInSeconds = value;
        }

        public int LoadCount
        {
            get => _loadCount;
            set => _loadCount = value;
        }

        /// <summary>
        /// Recreates the list when it is null, so this getter never returns null.
        /// </summary>
        public List<SerializedTriggerContainer> SerializedTriggerContainers
        {
            get
            {
                if (_triggerContainers == null)
                {
                    _triggerContainers = new List<SerializedTriggerContainer>();
                }
                return _triggerContainers;
            }
        }

        /// <summary>
        /// Returns the current counter and then increments it. With _highestID at 0, the first call
        /// returns 0 and the next returns 1.
        /// </summary>
        public int GenerateUniqueId()
        {
            int id = _highestID;
            _highestID++;
            return id;
        }

        /// <summary>
        /// Empties the entity collections, partnerships (with their index), bacteria data, trigger
        /// containers and story objectives. It leaves the level, round data, AI state, income
        /// registry, criteria variables, turn values and id counter as they are.
        /// </summary>
        public void Clear()
        {
            _teams.Clear();
            _commanders.Clear();
            _troops.Clear();
            _artifacts.Clear();
            _researchStates.Clear();
            _battles.Clear();
            ClearPartnerships();
            _bacteriaModifiers.Clear();
            _statuses.Clear();
            _bacterias.Clear();
            _triggerContainers.Clear();
            _storyObjectives.Clear();
        }

        public void OnBeforeSerialize()
        {
            // Raises the counter past every id in use so ids generated after a reload cannot
            // collide. For example, with _highestID at 5 and a troop holding Id 9, the counter
            // becomes 10. The casts below throw if a live list holds an element that is not the
            // concrete state type.
            _highestID = Math.Max(_highestID, HighestIdAmongstStates() + 1);
            _teamsSerializable.Clear();
            var teams = _teams.Cast<TeamState>().ToArray();
            _teamsSerializable.AddRange(teams);
            _commandersSerializable.Clear();
            _commandersSerializable.AddRange(_commanders.Cast<CommanderState>());
            _troopsSerializable.Clear();
            _troopsSerializable.AddRange(_troops.Cast<TroopState>());
            _artifactsSerializable.Clear();
            _artifactsSerializable.AddRange(_artifacts.Cast<ArtifactState>());
            _researchSerializable.Clear();
            _researchSerializable.AddRange(_researchStates.Cast<ResearchState>());
            _battlesSerializable.Clear();
            _battlesSerializable.AddRange(_battles.Cast<BattleState>());
            _partnershipsSerializable.Clear();
            _partnershipsSerializable.AddRange(_partnerships.Cast<PartnershipState>());
        }

        /// <summary>
        /// Restores the live lists from the mirrors. Partnerships go through AddPartnership so the
        /// team index is rebuilt as well. Bacteria modifiers and statuses are not restored here.
        /// </summary>
        public void OnAfterDeserialize()
        {
            _teams.Clear();
            _teams.AddRange(_teamsSerializable);
            _commanders.Clear();
            _commanders.AddRange(_commandersSerializable);
            _troops.Clear();
            _troops.AddRange(_troopsSerializable);
            _artifacts.Clear();
            _artifacts.AddRange(_artifactsSerializable);
            _researchStates.Clear();
            _researchStates.AddRange(_researchSerializable);
            _battles.Clear();
            _battles.AddRange(_battlesSerializable);
            ClearPartnerships();
            foreach (var pship in _partnershipsSerializable)
            {
                AddPartnership(pship);
            }
        }

        /// <summary>
        /// Each collection contributes its largest id, or -1 when empty, and the overall maximum is
        /// returned. If everything is empty the result is -1, so OnBeforeSerialize computes 0.
        /// Bacterias, modifiers and map entities are counted even though they have no mirror list
        /// here.
        /// </summary>
        private int HighestIdAmongstStates() =>
            new[]      {
                _teams.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _commanders.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _troops.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _artifacts.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _researchStates.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _battles.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _bacterias.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _bacteriaModifiers.Select(x => x.UniqueId).DefaultIfEmpty(-1).Max(),
                _level.MapEntityStates.Select(x => x.Id).DefaultIfEmpty(-1).Max()
            }.Max();

        public void PurgeBacteriaModifiers()
        {

        }

        /// <summary>
        /// Returns null for a team that is in no partnership. If a team was added in several
        /// partnerships, the one added last is returned.
        /// </summary>
        public IPartnershipState GetPartnershipByTeamId(int teamId)
        {

            if (!_partnershipsByTeam.TryGetValue(teamId, out var state))
            {
                return null;
            }
            return state;
        }

        /// <summary>
        /// Linear scan that returns the first partnership with a matching id, or null if none
        /// matches.
        /// </summary>
        public IPartnershipState GetPartnershipByPartnershipId(int partnershipId)
        {
            return _partnerships.FirstOrDefault(p => p.Id == partnershipId);
        }

        /// <summary>
        /// Each listed team id is pointed at this partnership, replacing any earlier entry for that
        /// team.
        /// </summary>
        public void AddPartnership(IPartnershipState partnership)
        {
            _partnerships.Add(partnership);
            foreach (var id in partnership.TeamsInPartnership)
            {
                _partnershipsByTeam[id] = partnership;
            }
        }

        public void ClearPartnerships()
        {
            _partnerships.Clear();
            _partnershipsByTeam.Clear();
        }

        public List<GameCriteriaVariable> AllGameCriteriaVariables => _gameCriteriaVariables;
    }

    public static class AdventureStateExtensions
    {
        /// <summary>
        /// Checks the type against each supported interface in order, and the first match decides
        /// which collection is searched. A type that implements several of these interfaces is
        /// resolved by the earliest one. Both map entity types and map entity state types are
        /// looked up among the level's map entity states. An id that is not found gives null; a
        /// null type or an unsupported type throws.
        /// </summary>
        public static IBacteriaOwner GetBacteriaOwner(this IAdventureState state, int stateId, Type type)
        {
            if (type == null)
            {
                throw new System.ArgumentNullException(nameof(type));
            }

            if (typeof(ICommanderState).IsAssignableFrom(type))
            {
                return state.Commanders.FirstOrDefault(x => x.Id == stateId);
            }

            if (typeof(ITroopState).IsAssignableFrom(type))
            {
                return state.Troops.FirstOrDefault(x => x.Id == stateId);
            }

            if (typeof(IArtifactState).IsAssignableFrom(type))
            {
                return state.Artifacts.FirstOrDefault(x => x.Id == stateId);
            }

            if (typeof(IResearchState).IsAssignableFrom(type))
            {
                return state.ResearchStates.FirstOrDefault(x => x.Id == stateId);
            }

            if (typeof(ITeamState).IsAssignableFrom(type))
            {
                return state.Teams.FirstOrDefault(x => x.Id == stateId);
            }

            if (typeof(IMapEntityState).IsAssignableFrom(type) || typeof(IMapEntity).IsAssignableFrom(type))
            {
                return state.LevelState.MapEntityStates.FirstOrDefault(x => x.Id == stateId);
            }

            throw new InvalidOperationException($"type {type.Name} is not supported");
        }

        public static bool IsBattlefieldOccupied(this IAdventureState state)
        {
            // True when at least one living team's turn data for the current round marks it as in
            // battle. Dead teams are ignored.
            return state.Teams.Where(t => t.IsAlive).Any(t => state.RoundData.GetTurnData(t.Id).IsCurrentlyInBattle);
        }
    }
}
