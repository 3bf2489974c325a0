/*
 * Holds lobby settings for a battle-only match: the chosen map, the teams and an id counter. Teams
 * are used through an interface list, which the Unity serializer does not store, so the lobby
 * copies them into a concrete list before serialization and back after deserialization. Each team
 * keeps its faction, AI mode, difficulty, commander, troops and placement flag in serialized
 * fields behind plain properties.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.BattleOnly
{
    [System.Serializable]
    public struct BattleOnlyMapSelection
    {
        public LevelType type;
        public string name;

        /// <summary>
        /// Joins type and name with an underscore, so a type printing as X with name Y gives X_Y.
        /// </summary>
        public override string ToString() => $"{type}_{name}";
    }

    [System.Serializable]
    public class BattleOnlyLobbyState : IBattleOnlyLobbyState, ISerializationCallbackReceiver
    {
        [SerializeField] private BattleOnlyMapSelection _mapSelection;
        /// <summary>
        /// Serialized, so ids keep counting from the saved value after a save and load.
        /// </summary>
        [SerializeField] private int _highestChildId;
        private List<IBattleOnlyLobbyTeamState> _teams = new List<IBattleOnlyLobbyTeamState>();

        public List<IBattleOnlyLobbyTeamState> Teams => _teams;

        public BattleOnlyMapSelection MapSelection { get => _mapSelection; set => _mapSelection = value; }

        [SerializeField] private List<BattleOnlyLobbyTeamState> _teamsSerializable = new List<BattleOnlyLobbyTeamState>();

        /// <summary>
        /// Returns the counter and then increments it: on a fresh lobby the first call returns 0
        /// and the next returns 1, so values from this counter are not repeated.
        /// </summary>
        public int GenerateUniqueId()
        {
            var result = _highestChildId;
            _highestChildId++;
            return result;
        }

        public void OnBeforeSerialize()
        {
            _teamsSerializable.Clear();
            // Cast throws InvalidCastException if any team is another IBattleOnlyLobbyTeamState
            // implementation, so only BattleOnlyLobbyTeamState instances can be saved.
            _teamsSerializable.AddRange(_teams.Cast<BattleOnlyLobbyTeamState>());
        }

        public void OnAfterDeserialize()
        {
            // Clearing first keeps teams from being duplicated if deserialization runs again on
            // the same object.
            _teams.Clear();
            _teams.AddRange(_teamsSerializable);
        }
    }
    
    [System.Serializable]
    public class BattleOnlyLobbyTeamState : IBattleOnlyLobbyTeamState
    {
        [SerializeField] private int _id;
        /// <summary>
        /// New teams start with faction index 1 and Worthy difficulty unless these are changed.
        /// </summary>
        [SerializeField] private int _factionIndex = 1;
        [SerializeField] private string _name;
        [SerializeField] private AiMode _aiMode;
        [SerializeField] private AiDifficulty _difficulty = AiDifficulty.Worthy;
        [SerializeField] private CommanderState _commander;
        [SerializeField] private TroopState[] _troops;
        /// <summary>
        /// Serialized with the team but exposed through no property here.
        /// </summary>
        [SerializeField] private BattleOnlyArmyDefinition _army = new BattleOnlyArmyDefinition();
        [SerializeField] private bool _hasSetPlacements;

        public int Id { get => _id; set => _id = value; }
        public int FactionIndex { get => _factionIndex; set => _factionIndex = value; }
        public AiMode AiMode { get => _aiMode; set => _aiMode = value; }
        public AiDifficulty AiDifficulty { get => _difficulty; set => _difficulty = value; }
        public bool HasSetPlacements { get => _hasSetPlacements; set => _hasSetPlacements = value; }

        public string Name { get => _name; set => _name = value; }
        public CommanderState Commander { get => _commander; set => _commander = value; }
        public TroopState[] Troops { get => _troops; set => _troops = value; }
    }
}
