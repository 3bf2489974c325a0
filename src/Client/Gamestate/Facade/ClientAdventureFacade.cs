/*
 * Client-side aggregate over the adventure game state: it holds the sub-facades for level, teams,
 * troops, artifacts, research, commanders, commands, map entities and bacterias, and passes most
 * scalar properties straight through to the shared IAdventureState. Initialize subscribes to the
 * commands facade's win-condition event so that Result gets filled, and Dispose removes that
 * subscription. Serialize and Deserialize round-trip the whole state as JSON. Deserialize first
 * resets the state to defaults, then reapplies game config and rebuilds map entities and the level
 * map. PrepareStateForHostMigration strips battle flags, garrison troops, fake and map-entity
 * commanders and battle contents from the state in place.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientAdventureFacade : IClientAdventureFacade
    {
        /// <summary>
        /// The single state object behind every pass-through property and behind Serialize and
        /// Deserialize.
        /// </summary>
        private readonly IAdventureState _adventureState;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly Fennelia.GameConfig.IGameConfig _gameConfig;
        private readonly IGameSessionTimeRetriever _gameSessionTimeRetriever;

        [Inject]
        public ClientAdventureFacade(
            IClientLevelFacade levelFacade, 
            IClientTeamFacade teamFacade, 
            IClientTroopFacade troopFacade, 
            IClientArtifactFacade artifactFacade, 
            IClientCommanderFacade commanderFacade, 
            IClientCommandsFacade commandsFacade, 
            ICommonBacteriaFacade bacteriaFacade, 
            IAdventureState adventureState, 
            IJsonSerializer jsonSerializer, 
            IClientMapEntityFacade mapEntityFacade, 
            IClientResearchFacade researchFacade,
            Fennelia.GameConfig.IGameConfig gameConfig,
            IGameSessionTimeRetriever gameSessionTimeRetriever)
        {
            Level = levelFacade;
            Teams = teamFacade;
            Troops = troopFacade;
            Artifacts = artifactFacade;
            Commanders = commanderFacade;
            Commands = commandsFacade;
            Bacterias = bacteriaFacade;
            _adventureState = adventureState;
            _jsonSerializer = jsonSerializer;
            _gameConfig = gameConfig;
            _gameSessionTimeRetriever = gameSessionTimeRetriever;
            MapEntities = mapEntityFacade;
            Research = researchFacade;
        }

        /// <summary>
        /// Initialize and Dispose must be called as a pair. Without Initialize, Result stays null,
        /// because HandleWinCondition is the only thing that assigns it.
        /// </summary>
        public void Initialize()
        {
            Commands.OnWinConditionComplete += HandleWinCondition;
        }

        public void Dispose()
        {
            Commands.OnWinConditionComplete -= HandleWinCondition;
        }

        public bool IsGameStarted
        {
            get => _adventureState.IsStarted;
            set => _adventureState.IsStarted = value;
        }

        public IClientLevelFacade Level { get; private set; }
        /// <summary>
        /// Explicit interface members return the same client-typed instances, so callers holding
        /// ICommonAdventureFacade reach the same sub-facades.
        /// </summary>
        ICommonLevelFacade ICommonAdventureFacade.Level => Level;

        public IClientTeamFacade Teams { get; private set; }
        ICommonTeamFacade ICommonAdventureFacade.Teams => Teams;

        public IClientTroopFacade Troops { get; private set; }
        ICommonTroopFacade ICommonAdventureFacade.Troops => Troops;

        public IClientArtifactFacade Artifacts { get; private set; }
        IArtifactFacade ICommonAdventureFacade.Artifacts => Artifacts;

        public IClientResearchFacade Research { get; private set; }
        IResearchFacade ICommonAdventureFacade.Research => Research;

        public IClientCommanderFacade Commanders { get; private set; }
        ICommonCommanderFacade ICommonAdventureFacade.Commanders => Commanders;

        public IClientCommandsFacade Commands { get; private set; }
        ICommonCommandsFacade ICommonAdventureFacade.Commands => Commands;
        public IClientMapEntityFacade MapEntities { get; private set; }
        ICommonMapEntityFacade ICommonAdventureFacade.MapEntities => MapEntities;

        public ICommonBacteriaFacade Bacterias { get; private set; }

        public GameMode GameMode => _adventureState.GameMode;

        public int InstanceRandomSeed
        {
            get => _adventureState.InstanceRandomSeed;
            set => _adventureState.InstanceRandomSeed = value;
        }

        /// <summary>
        /// Unlike the neighbouring properties, this counter lives on the facade, not in
        /// _adventureState. Serialize therefore does not include it, and Deserialize does not reset
        /// it.
        /// </summary>
        public int AmountOfPerformedHostMigrations { get; set; }

        public int PlaytimeInSeconds
        {
            get => _adventureState.PlaytimeInSeconds;
            set => _adventureState.PlaytimeInSeconds = value;
        }

        public AdventureGameResult Result { get; private set; }
        
        public void PrepareStateForHostMigration()
        {
            // Clears the in-battle flag for every team in Teams.All.
            foreach(var team in Teams.All) 
            {
                Teams.GetTurnData(team.Id).IsCurrentlyInBattle = false;
            }
            
            // Remove Garrison troops
            for (int i = _adventureState.Troops.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that RemoveAt(i) only shifts entries already visited.
                // For example, with troops at 0, 1 and 2, removing index 2 leaves 0 and 1 where
                // they were.
                if (_adventureState.Troops[i].ParentType != TroopParentType.Garrison)
                    continue;
                
                _adventureState.Troops.RemoveAt(i);
            }

            // Remove fake and building commanders
            for (int i = _adventureState.Commanders.Count - 1; i >= 0; i--)
            {
                var commander = _adventureState.Commanders[i];
                var commanderDefinition = Commanders.GetDefinition(commander);
                // A commander whose definition cannot be found is kept as it is.
                if (commanderDefinition == null)
                {
                    continue;
                }

                var usageType = commanderDefinition.Usage;
                // Only AsFake and AsMapEntity commanders go on to be removed. Every other usage is
                // skipped and kept.
                if (usageType != CommanderUsageType.AsFake && usageType != CommanderUsageType.AsMapEntity)
                {
                    continue;
                }

                if (usageType == CommanderUsageType.AsFake)
                {
                    // Only fake commanders lose their troops here. ToArray snapshots the list
                    // first, so Troops.Remove does not change the sequence being enumerated.
                    foreach (var troop in Troops.GetForCommander(commander.Id).ToArray())
                    {
                        Troops.Remove(troop.Id);
                    }
                }
                
                if (commander.IsStoredInBuilding())
                {
                    var parentBuilding = MapEntities.Get(commander.StoredBuildingId);

                    // The building's slot is reset to -1 only if it still points at this
                    // commander, so a building now storing a different commander keeps that link.
                    if (parentBuilding != null &&
                        parentBuilding.TryGetComponent(out Common.Entities.Adventure.ICommanderStorageComponent commanderStorageComponent) &&
                        commanderStorageComponent.StoredCommanderId == commander.Id)
                    {
                        commanderStorageComponent.StoredCommanderId = -1;
                    }
                }

                // The commander is removed last, after its troops and its building link have been
                // dealt with.
                _adventureState.Commanders.RemoveAt(i);
            }
            
            foreach(var battle in _adventureState.Battles)
            {
                // Battles are emptied through Clear but stay in the list.
                battle.Clear();
            }
        }

        private void HandleWinCondition(AdventureGameResult payload)
        {
            Result = payload;
        }

        public MapSettings MapSettings
        {
            get => _adventureState.MapSettings;
            set => _adventureState.MapSettings = value;
        }

        /// <summary>
        /// Read live from the time retriever on each access rather than from the state, so it is
        /// not part of Serialize output.
        /// </summary>
        public int SecondsPassed => _gameSessionTimeRetriever.GetSecondsPassed();
        
        public int RoundNumber => _adventureState.RoundData.RoundNumber;

        public string Serialize()
        {
            return _jsonSerializer.ToJson(_adventureState);
        }
        
        public void Deserialize(string json)
        {
            // Clear runs first, and then a freshly serialized default AdventureState is
            // overwritten onto the state. This way, fields missing from the incoming json take
            // default values instead of keeping values from the previous game.
            _adventureState.Clear();
            
            _jsonSerializer.FromJsonOverwrite(_jsonSerializer.ToJson(new AdventureState()), _adventureState);
            _jsonSerializer.FromJsonOverwrite(json, _adventureState);
            // OnDeserialized is raised only after both overwrites, so handlers see the loaded
            // data.
            _adventureState.OnDeserialized?.Invoke();
            // The state's own config is applied first and the map metadata config second, both
            // through ApplyTemporary.
            _gameConfig.ApplyTemporary(_adventureState.GameConfig);
            _gameConfig.ApplyTemporary(_adventureState.LevelState.Map.Metadata.GameConfig);
            // Entities are rebuilt from the loaded state before the level map is replaced with the
            // loaded map.
            MapEntities.RebuildEntities();
            Level.ReplaceMap(_adventureState.LevelState.Map, false);
        }

        public void SetGameConfig(string json)
        {
            // Only stores the string. It takes effect through ApplyTemporary when Deserialize
            // runs.
            _adventureState.GameConfig = json;
        }

        public List<GameCriteriaVariable> AllGameCriteriaVariables => _adventureState.AllGameCriteriaVariables;

        public int LoadCount => _adventureState.LoadCount;
    }
}
