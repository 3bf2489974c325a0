/*
 * Groups the server-side sub-facades (level, teams, commanders, troops, artifacts, commands, map
 * entities, research, bacteria) behind one object and forwards its own scalar properties to the
 * injected adventure state. Serialize turns the whole adventure state into JSON. Deserialize
 * resets that state to defaults, overlays the saved JSON, reapplies the stored game config
 * overrides, rebuilds map entities and swaps in the loaded map. Once Initialize has subscribed to
 * disconnects, client IDs are dropped from the ready-to-sync list when their player leaves, and
 * Dispose unsubscribes. CreateRoundData builds each round's turn queue, either one team per turn
 * in ID order or through the adaptive simultaneous helper.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using Zenject;

#endregion

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public class ServerAdventureFacade : IServerAdventureFacade
    {
        private readonly IAdventureState _adventureState;
        private readonly IPlayerManager _playerManager;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IGameSessionTimeRetriever _gameSessionTimeRetriever;
        private readonly IGameConfig _gameConfig;
        /// <summary>
        /// Builds turn queues for the adaptive simultaneous style; it is given this facade when
        /// constructed.
        /// </summary>
        private readonly AdaptiveSimTurnsHelper _simTurnsHelper;

        public Action<SetupReason> OnSetup { get; set; }

        [Inject]
        public ServerAdventureFacade(
            IAdventureState adventureState,
            IServerLevelFacade levelFacade,
            IServerTeamFacade teamFacade,
            IServerCommanderFacade commanderFacade,
            IServerTroopFacade troopFacade,
            IServerArtifactFacade artifactFacade,
            IServerCommandsFacade commandsFacade,
            ICommonBacteriaFacade bacteriaFacade,
            IPlayerManager playerManager,
            IJsonSerializer jsonSerializer,
            IServerMapEntityFacade mapEntityFacade,
            IServerResearchFacade researchFacade,
            IGameSessionTimeRetriever gameSessionTimeRetriever,
            IGameConfig gameConfig)
        {
            _adventureState = adventureState;
            Level = levelFacade;
            Teams = teamFacade;
            Commanders = commanderFacade;
            Troops = troopFacade;
            Artifacts = artifactFacade;
            Commands = commandsFacade;
            Bacterias = bacteriaFacade;
            _playerManager = playerManager;
            _jsonSerializer = jsonSerializer;
            _gameSessionTimeRetriever = gameSessionTimeRetriever;
            _gameConfig = gameConfig;
            MapEntities = mapEntityFacade;
            Research = researchFacade;
            // Holds client IDs; it starts empty and HandlePlayerDisconnected removes IDs from it.
            ClientsReadyToSync = new List<int>();

            // Created last, after every sub-facade property and field has been assigned, because
            // the helper receives this instance.
            _simTurnsHelper = new AdaptiveSimTurnsHelper(this);
        }

        /// <summary>
        /// Must be called for disconnect cleanup to run; Dispose removes the same handler, so the
        /// two calls should be paired.
        /// </summary>
        public void Initialize()
        {
            _playerManager.OnPlayerDisconnected += HandlePlayerDisconnected;
        }

        public void Dispose()
        {
            _playerManager.OnPlayerDisconnected -= HandlePlayerDisconnected;
        }

        private void HandlePlayerDisconnected(IPlayer player)
        {
            UnityEngine.Debug.Log($"TMP ServerAdventureFacade.HandlePlayerDisconnected({player})");
            // List.Remove drops only the first match, so a client ID listed twice would still be
            // present once after this.
            if (ClientsReadyToSync.Contains(player.ClientID))
            {
                ClientsReadyToSync.Remove(player.ClientID);
            }
        }

        public bool IsGameStarted
        {
            get => _adventureState.IsStarted;
            set => _adventureState.IsStarted = value;
        }
        
        public IServerLevelFacade Level { get; }
        ICommonLevelFacade ICommonAdventureFacade.Level => Level;
        public IServerTeamFacade Teams { get; }
        ICommonTeamFacade ICommonAdventureFacade.Teams => Teams;
        public IServerCommanderFacade Commanders { get; }
        ICommonCommanderFacade ICommonAdventureFacade.Commanders => Commanders;
        public IServerTroopFacade Troops { get; }

        ICommonTroopFacade ICommonAdventureFacade.Troops => Troops;

        public IServerArtifactFacade Artifacts { get; }
        IArtifactFacade ICommonAdventureFacade.Artifacts => Artifacts;

        public IServerResearchFacade Research { get; private set; }
        IResearchFacade ICommonAdventureFacade.Research => Research;

        public IServerCommandsFacade Commands { get; }
        ICommonCommandsFacade ICommonAdventureFacade.Commands => Commands;
        public IServerMapEntityFacade MapEntities { get; }
        ICommonMapEntityFacade ICommonAdventureFacade.MapEntities => MapEntities;
        public ICommonBacteriaFacade Bacterias { get; }

        public GameMode GameMode => _adventureState.GameMode;

        /// <summary>
        /// Counts by enumerating every player from the player manager on each read.
        /// </summary>
        public int ClientCount => _playerManager.All.Count();

        public List<int> ClientsReadyToSync { get; set; }

        public int InstanceRandomSeed
        {
            get => _adventureState.InstanceRandomSeed;
            set => _adventureState.InstanceRandomSeed = value;
        }

        public int AmountOfPerformedHostMigrations { get; set; }

        /// <summary>
        /// The adventure state object itself acts as the global bacteria owner.
        /// </summary>
        public IBacteriaOwner GetGlobalNode()
        {
            return _adventureState;
        }

        public void SetGameMode(GameMode gameMode)
        {
            _adventureState.GameMode = gameMode;
        }

        public string Serialize()
        {
            return _jsonSerializer.ToJson(_adventureState);
        }

        public MapSettings MapSettings
        {
            get => _adventureState.MapSettings;
            set => _adventureState.MapSettings = value;
        }

        /// <summary>
        /// Comes from the session time retriever and is separate from PlaytimeInSeconds, which is
        /// stored in the adventure state and saved with it.
        /// </summary>
        public int SecondsPassed => _gameSessionTimeRetriever.GetSecondsPassed();
        public int RoundNumber => _adventureState.RoundData.RoundNumber;

        public int PlaytimeInSeconds
        {
            get => _adventureState.PlaytimeInSeconds;
            set => _adventureState.PlaytimeInSeconds = value;
        }

        public void Deserialize(string json)
        {
            // After Clear, the state is overwritten with a fresh AdventureState's JSON, so fields
            // the saved JSON omits end up at defaults rather than keeping values from the previous
            // game.
            _adventureState.Clear();
            _jsonSerializer.FromJsonOverwrite(
                _jsonSerializer.ToJson(new AdventureState()), _adventureState);
            _jsonSerializer.FromJsonOverwrite(json, _adventureState);

            // Subscribers run after the state is fully loaded, but before the config is applied
            // and before entities and the map are rebuilt.
            _adventureState.OnDeserialized?.Invoke();

            // The adventure-wide config is applied first and the map metadata config second, so
            // the map's values are the last ones applied.
            _gameConfig.ApplyTemporary(_adventureState.GameConfig);
            _gameConfig.ApplyTemporary(_adventureState.LevelState.Map.Metadata.GameConfig);

            // Entities are rebuilt from the loaded state before the level map is replaced.
            MapEntities.RebuildEntities();

            Level.ReplaceMap(_adventureState.LevelState.Map, false);
        }

        public int GenerateUniqueId()
        {
            return _adventureState.GenerateUniqueId();
        }

        public void SetGameConfig(string json)
        {
            _adventureState.GameConfig = json;
        }

        public List<GameCriteriaVariable> AllGameCriteriaVariables => _adventureState.AllGameCriteriaVariables;

        public int LoadCount => _adventureState.LoadCount;

        /// <summary>
        /// For Strict style, teams with IDs 3, 1 and 2 give three turns holding teams 1, 2 and 3 in
        /// that order. Any other style except AdaptiveSimultaneous throws.
        /// </summary>
        public AdventureRound CreateRoundData(TurnStyle style)
        {
            var roundData = new AdventureRound();

            switch (style)
            {
                case TurnStyle.Strict:
                    CreateStrictTurnStyle(roundData);
                    break;
                case TurnStyle.AdaptiveSimultaneous:
                    _simTurnsHelper.CreateAdaptiveSimultaneousTurnStyle(roundData);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(style), style, "Turn Style not supported!");
            }

            roundData.TurnStyle = style;
                
            return roundData;
        }

        private void CreateStrictTurnStyle(AdventureRound round)
        {
            foreach (var team in Teams.All.OrderBy(t => t.Id))
            {
                round.TurnQueue.Add(CreateTurnForTeam(team));
            }
        }

        /// <summary>
        /// Each turn holds one team entry, and the entry copies the team's alive flag as it is at
        /// the time the turn is created.
        /// </summary>
        private AdventureTurn CreateTurnForTeam(ITeamState team)
        {
            return new AdventureTurn
            {
                Teams =
                {
                    new AdventureTurnTeamData
                    {
                        IsAlive = team.IsAlive,
                        TeamId = team.Id
                    }
                }
            };
        }
    }
}
