/*
 * Holds the serializable state of one battle: location, surroundings, map, turn counters, team
 * roles, troop placements, queue, client sync counters and the battle's own teams, commanders,
 * troops, artifacts, research and map entities. The game works with those entities through
 * interface-typed lists, which are not serialized. Unity's serialization callbacks copy them into
 * concrete-typed mirror lists before serializing and rebuild them after deserializing. The battle
 * also hands out ids to its child entities through a running counter. The serialization hook moves
 * that counter past the highest id found among the entities, so an id made after a save and load
 * does not collide with one already in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.States
{
    [Serializable]
    public class BattleState : IBattleState, IBacteriaOwner, IResearchProvider, IUniqueIdProvider, IArtifactProvider, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Next id that GenerateUniqueId hands out; OnBeforeSerialize can raise it but never lowers
        /// it.
        /// </summary>
        [SerializeField] private int _highestChildId;
        [SerializeField] private int _id;
        [SerializeField] private bool _isActive;
        [SerializeField] private bool _isQuickBattle;
        [SerializeField] private bool _isReplay;
        [SerializeField] private bool _isBattleFinalized;
        [SerializeField] private BattleMode _battleMode;
        [SerializeField] private GameMode _gameMode;
        [SerializeField] private int _startedClients;

        [SerializeField] private Vector2Int _location;
        [SerializeField] private BattleSurroundings _surroundings;

        [SerializeField] private int _currentTurn;
        [SerializeField] private int _currentEndTurnRound;
        /// <summary>
        /// Seeded from the construction time's tick count, so battles built at different moments
        /// get different seeds; the int cast keeps only part of the tick value.
        /// </summary>
        [SerializeField] private int _instanceRandomSeed;
        [SerializeField] private BattleTroopPlacementDefinition[] _attackerTroopPlacements;
        [SerializeField] private BattleTroopPlacementDefinition[] _defenderTroopPlacements;
        [SerializeField] private ThreatLevelPayload _threatLevel;
        [SerializeField] private ThreatLevelPayload _defenderThreatLevel;
        /// <summary>
        /// -1 means no team has been assigned; Clear restores this value.
        /// </summary>
        [SerializeField] private int _attackingTeamId = -1;
        [SerializeField] private int _defendingTeamId = -1;

        [SerializeField] private List<BacteriaReference> _bacterias = new();
        [SerializeField] private List<QueuedTroop> _queue = new();

        /// <summary>
        /// Concrete-typed mirrors of the interface lists below, filled only by OnBeforeSerialize
        /// and read back by OnAfterDeserialize.
        /// </summary>
        [SerializeField] private List<TeamState> _teamsSerializable = new();
        [SerializeField] private List<CommanderState> _battleCommandersSerializable = new();
        [SerializeField] private List<BattleTroopState> _battleTroopsSerializable = new();
        [SerializeField] private List<ArtifactState> _battleArtifactsSerializable = new();
        [SerializeField] private List<ResearchState> _researchSerializable = new();
        [SerializeField] private List<MapEntityState> _mapEntitiesSerializable = new();
        [SerializeField] private List<PostBattleAction> _attackerPostBattleActions = new();

        [SerializeField] private MapFormat _mapFormat = new();
        /// <summary>
        /// Not serialized, like the modifiers and interface lists below, so its contents do not
        /// survive a save and load.
        /// </summary>
        private List<BacteriaOwnerStatus> _statuses = new();
        [SerializeField] private AiBattleState _aiBattleState = new();

        private List<BacteriaModifier> _bacteriaModifiers = new();
        [SerializeField] private List<int> _syncedClients = new();

        /// <summary>
        /// Working lists used at runtime; they are not serialized, so they reach storage only
        /// through the mirror lists.
        /// </summary>
        private List<ITeamState> _teams = new();

        private List<ICommanderState> _battleCommanders = new();
        private List<IBattleTroopState> _battleTroops = new();
        private List<IArtifactState> _battleArtifacts = new();
        private List<IResearchState> _researchStates = new();
        private List<IMapEntityState> _mapEntities = new();
        [SerializeField] private int _currentTroopId = -1;

        public BattleState(int id)
        {
            _id = id;
            _instanceRandomSeed = (int)DateTime.Now.Ticks;
        }

        public MapFormat Map
        {
            get => _mapFormat;
            set => _mapFormat = value;
        }

        public int InstanceRandomSeed
        {
            get => _instanceRandomSeed;
            set => _instanceRandomSeed = value;
        }

        public BattleTroopPlacementDefinition[] AttackerTroopPlacements
        {
            get => _attackerTroopPlacements;
            set => _attackerTroopPlacements = value;
        }

        public BattleTroopPlacementDefinition[] DefenderTroopPlacements
        {
            get => _defenderTroopPlacements;
            set => _defenderTroopPlacements = value;
        }

        public int CurrentEndTurnRound
        {
            get => _currentEndTurnRound;
            set => _currentEndTurnRound = value;
        }

        public BattleMode BattleMode
        {
            get => _battleMode;
            set => _battleMode = value;
        }

        public IAiBattleState Ai => _aiBattleState;

        public ThreatLevelPayload ThreatLevel
        {
            get => _threatLevel;
            set => _threatLevel = value;
        }

        public ThreatLevelPayload DefenderThreatLevel
        {
            get => _defenderThreatLevel;
            set => _defenderThreatLevel = value;
        }

        public int Id => _id;

        public int HighestID
        {
            get => _highestChildId;
            set => _highestChildId = value;
        }

        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            // The setter casts to List, so assigning any other IList implementation throws
            // InvalidCastException; the other IList setters in this class do the same.
            set => _bacterias = (List<BacteriaReference>)value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>)value;
        }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _statuses;
            set => _statuses = (List<BacteriaOwnerStatus>)value;
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // The event fires only on a real change, so setting the same value twice raises it
                // once.
                var changed = _isActive != value;
                _isActive = value;
                if (changed)
                {
                    // Passes IsEnabled, which simply mirrors IsActive.
                    OnEnableStateChanged.SafeInvoke(IsEnabled);
                }
            }
        }

        public bool IsFinalized
        {
            get => _isBattleFinalized;
            set => _isBattleFinalized = value;
        }

        public bool IsEnabled => IsActive;

        public Action<bool> OnEnableStateChanged { get; set; }

        public bool IsQuickBattle
        {
            get => _isQuickBattle;
            set => _isQuickBattle = value;
        }

        public bool IsReplay
        {
            get => _isReplay;
            set => _isReplay = value;
        }

        /// <summary>
        /// Read from the current map's metadata; after Clear this is the size of a fresh MapFormat.
        /// </summary>
        public Vector2Int Size => _mapFormat.Metadata.Size;

        public List<int> SyncedClients
        {
            get => _syncedClients;
            set => _syncedClients = value;
        }

        public int StartedClients
        {
            get => _startedClients;
            set => _startedClients = value;
        }

        public IList<QueuedTroop> Queue
        {
            get => _queue;
            set => _queue = (List<QueuedTroop>)value;
        }

        public int AttackingTeamId
        {
            get => _attackingTeamId;
            set => _attackingTeamId = value;
        }

        public int DefendingTeamId
        {
            get => _defendingTeamId;
            set => _defendingTeamId = value;
        }

        public List<ITeamState> BattleTeams => _teams;

        public List<ICommanderState> BattleCommanders => _battleCommanders;

        public List<IBattleTroopState> BattleTroops => _battleTroops;
        public List<IArtifactState> Artifacts => _battleArtifacts;
        public List<IResearchState> ResearchStates => _researchStates;
        public List<IMapEntityState> MapEntityStates => _mapEntities;

        public List<PostBattleAction> AttackerPostBattleActions
        {
            get => _attackerPostBattleActions;
            set => _attackerPostBattleActions = value;
        }

        public GameMode GameMode
        {
            get => _gameMode;
            set => _gameMode = value;
        }

        public Vector2Int Location
        {
            get => _location;
            set => _location = value;
        }

        public BattleSurroundings Surroundings
        {
            get => _surroundings;
            set => _surroundings = value;
        }

        public int CurrentTurn
        {
            get => _currentTurn;
            set => _currentTurn = value;
        }
        
        public int CurrentTroopId
        {
            get => _currentTroopId;
            set => _currentTroopId = value;
        }

        public int Level => 1;

        /// <summary>
        /// Returns the counter and then advances it: with _highestChildId at 5 the call returns 5
        /// and leaves 6 for the next caller.
        /// </summary>
        public int GenerateUniqueId()
        {
            var id = _highestChildId;
            _highestChildId++;
            return id;
        }

        /// <summary>
        /// Resets the battle for reuse. The map is replaced with a new instance, so code still
        /// holding the old MapFormat does not see the reset.
        /// </summary>
        public void Clear()
        {
            _highestChildId = 0;
            _attackingTeamId = -1;
            _defendingTeamId = -1;
            _currentEndTurnRound = 0;


            _bacterias?.Clear();
            _bacteriaModifiers?.Clear();
            _isActive = false;
            _isBattleFinalized = false;
            _isQuickBattle = false;


            //Gamestate refs
            _queue?.Clear();
            _teamsSerializable?.Clear();
            _battleCommandersSerializable?.Clear();
            _battleTroopsSerializable?.Clear();
            _battleArtifactsSerializable?.Clear();
            _mapEntitiesSerializable?.Clear();

            _gameMode = GameMode.Undefined;
            _mapFormat = new MapFormat();
            _startedClients = 0;
            _syncedClients?.Clear();

            _teams?.Clear();
            _battleCommanders?.Clear();
            _battleTroops?.Clear();
            _battleArtifacts?.Clear();
            _researchStates?.Clear();
            _mapEntities?.Clear();
        }

        public void OnBeforeSerialize()
        {
            // Entity ids may have been set from outside, so the counter is moved past the largest
            // of them. If a troop has id 7 while the counter is 3, the counter becomes 8. With all
            // lists empty, the helper returns -1 and the floor is 0.
            _highestChildId =
                Math.Max(_highestChildId, HighestIdAmongstStates() + 1); //Make sure we keep track of next free id

            _teamsSerializable.Clear();
            // Cast throws InvalidCastException if any element is not the concrete TeamState; the
            // same holds for each list below.
            _teamsSerializable.AddRange(_teams.Cast<TeamState>());

            _battleCommandersSerializable.Clear();
            _battleCommandersSerializable.AddRange(_battleCommanders.Cast<CommanderState>());

            _battleTroopsSerializable.Clear();
            _battleTroopsSerializable.AddRange(_battleTroops.Cast<BattleTroopState>());

            _battleArtifactsSerializable.Clear();
            _battleArtifactsSerializable.AddRange(_battleArtifacts.Cast<ArtifactState>());

            _researchSerializable.Clear();
            _researchSerializable.AddRange(_researchStates.Cast<ResearchState>());

            _mapEntitiesSerializable.Clear();
            _mapEntitiesSerializable.AddRange(_mapEntities.Cast<MapEntityState>());
        }

        public void OnAfterDeserialize()
        {
            // A null mirror list leaves the matching working list untouched; otherwise the working
            // list is rebuilt from scratch so that no stale entries remain.
            if (_teamsSerializable != null)
            {
                // Ensures the working list exists before refilling it, in case it is null at this
                // point.
                _teams ??= new List<ITeamState>();
                _teams.Clear();
                _teams.AddRange(_teamsSerializable);
            }

            if (_battleCommandersSerializable != null)
            {
                _battleCommanders ??= new List<ICommanderState>();
                _battleCommanders.Clear();
                _battleCommanders.AddRange(_battleCommandersSerializable);
            }

            if (_battleTroopsSerializable != null)
            {
                _battleTroops ??= new List<IBattleTroopState>();
                _battleTroops.Clear();
                _battleTroops.AddRange(_battleTroopsSerializable);
            }

            if (_battleArtifactsSerializable != null)
            {
                _battleArtifacts ??= new List<IArtifactState>();
                _battleArtifacts.Clear();
                _battleArtifacts.AddRange(_battleArtifactsSerializable);
            }

            if (_researchSerializable != null)
            {
                _researchStates ??= new List<IResearchState>();
                _researchStates.Clear();
                _researchStates.AddRange(_researchSerializable);
            }

            if (_mapEntitiesSerializable != null)
            {
                _mapEntities ??= new List<IMapEntityState>();
                _mapEntities.Clear();
                _mapEntities.AddRange(_mapEntitiesSerializable);
            }
        }

        /// <summary>
        /// Takes the largest id in each entity list, using -1 for an empty list, and returns the
        /// largest of those. The result is -1 only when every list is empty.
        /// </summary>
        private int HighestIdAmongstStates()
        {
            return new[]
            {
                _teams.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _battleCommanders.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _battleTroops.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _battleArtifacts.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _researchStates.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _researchStates.Select(x => x.Id).DefaultIfEmpty(-1).Max(),
                _mapEntities.Select(x => x.Id).DefaultIfEmpty(-1).Max()
            }.Max();
        }

        public void PurgeBacteriaModifiers()
        {
            //Do nothing, battle state stuff doesn't get purged
        }
    }
}
