/*
 * Shared lobby logic for client and server. It reads and writes the lobby state object, joins it
 * with the network layer's teams and players, and serializes it to JSON. Most properties forward
 * straight to ILobbyState, while questions of team ownership go through GetNetworkTeam, which
 * looks a team up by id. Deserialize overwrites the existing state object in place, so references
 * to it held elsewhere stay valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Lobby
{
    public abstract class CommonLobbyFacade : ICommonLobbyFacade
    {
        protected ILobbyState _state;
        protected IJsonSerializer _jsonSerializer;
        protected IGame _game;
        protected IPlayerPrefs _playerPrefs;
        public abstract Action OnTeamsChanged { get; set; }
        public abstract int LocalClientId { get; }

        public LobbyStateType StateType => _state.Type;
        public bool LocalIsReady
        {
            get
            {
                // False when the local client controls no team; otherwise the ready flag of the
                // first team that GetForClient returns.
                bool localIsReady = false;
                var localTeams = GetForClient(LocalClientId);
                if (localTeams.Length > 0)
                {
                    localIsReady = localTeams.First().IsReadyToStart;
                }
                return localIsReady;
            }
        }
        public LobbyHandshakeState HandshakeState 
        { 
            get => _state.HandshakeState; 
            set => _state.HandshakeState = value;
        }

        public int HandshakingClient 
        { 
            get => _state.HandshakingClient; 
            set => _state.HandshakingClient = value;
        }

        public AdventureMapMetadata CurrentMap 
        { 
            get => _state.CurrentMap;
            set
            {
                _state.CurrentMap = value;
                // Also stores the map's path in player prefs. The value must not be null, because
                // PathName is read without a check.
                _playerPrefs.SetString("adventure.lobby.map", value.PathName);
            }
        }
        public List<MiniMapPreviewStartingLocation> StartingLocations 
        { 
            get => _state.StartingLocations; 
            set => _state.StartingLocations = value;
        }
        public MapSettings MapSettings
        {
            get => _state.MapSettings;
            set => _state.MapSettings = value;
        }
        public MapProviderData CurrentMapProviderData 
        { 
            get => _state.CurrentMapProviderData; 
            set => _state.CurrentMapProviderData = value;
        }
        public ILobbyTeamState[] AllTeams => _state.Teams.ToArray();
        public bool IsHosting => _game.isHosting;
        public ITeamManager NetworkTeamManager => _game.client.Teams;
        public IClientPlayerManager NetworkPlayerManager => _game.client.Players;
        public ICommonCommandsLobbyFacade Commands { get; private set; }

        /// <summary>
        /// Every TeamColor except Default, fixed at construction. GetAllTeamColors copies it, so
        /// this sequence is never consumed.
        /// </summary>
        private IEnumerable<TeamColor> _allAvailableTeamColors;
        /// <summary>
        /// Returns eight colors indexed by team id. In the first pass, each team keeps its current
        /// color if that color is not Default and no earlier team has taken it, and its slot is
        /// marked filled. In the second pass, each remaining slot takes the next unused color in
        /// enum order. Example: if teams 0 and 1 both hold color C, team 0 keeps C and team 1 gets
        /// the first unused color. Team ids must lie in 0..7, and there must be at least as many
        /// unused colors as free slots.
        /// </summary>
        public List<int> GetAllTeamColors()
        {
            var newTeamColors = new List<TeamColor>();
            newTeamColors.AddRange(_allAvailableTeamColors);
            
            var resultList = new List<int>();
            var freeSlots = new List<int>();
            for (int i = 0; i < 8; i++)
            {
                resultList.Add(99);
                freeSlots.Add(i);
            }

            foreach (var lobbyState in AllTeams)
            {
                var networkTeam = GetNetworkTeam(lobbyState.Id);
                var teamColor = TeamColorExtensions.GetTeamColorFromIndex(networkTeam.Color);

                int colorIndex = newTeamColors.IndexOf(teamColor);
                if (teamColor != TeamColor.Default && colorIndex != -1)
                {
                    resultList[lobbyState.Id] = networkTeam.Color;
                    newTeamColors.RemoveAt(colorIndex);
                    
                    int slotIndex = freeSlots.IndexOf(lobbyState.Id);
                    if (slotIndex != -1)
                    {
                        freeSlots.RemoveAt(slotIndex);
                    }
                }
            }

            foreach (int slotIndex in freeSlots)
            {
                var newColor = newTeamColors[0];
                newTeamColors.RemoveAt(0);
                // Stores the color as an integer, the same form that networkTeam.Color holds.
                resultList[slotIndex] = newColor.GetTeamColorIndex(0);
            }
            
            return resultList;
        }
        
        public CommonLobbyFacade(ILobbyState state, IJsonSerializer jsonSerializer, IGame game, ICommonCommandsLobbyFacade commandsFacade, IPlayerPrefs playerPrefs)
        {
            _state = state;
            _jsonSerializer = jsonSerializer;
            _game = game;
            _playerPrefs = playerPrefs;
            Commands = commandsFacade;
            // Computed once. Default is excluded because GetAllTeamColors never counts it as a
            // usable color.
            _allAvailableTeamColors = 
                ((TeamColor[])Enum.GetValues(typeof(TeamColor))).Where(x => x != TeamColor.Default).ToArray();
        }

        public ILobbyTeamState GetTeamState(int teamId)
        {
            return _state.Teams.FirstOrDefault(x => x.Id == teamId);
        }

        /// <summary>
        /// Reads from the client's team manager, even in the server subclass. Returns null when no
        /// team has that id, which IsClientInTeam and GetClientForTeam turn into false and -1.
        /// </summary>
        public ITeam GetNetworkTeam(int teamId)
        {
            return _game.client.Teams.All.FirstOrDefault(x => x.TeamID == teamId);
        }

        public ILobbyTeamState[] GetForClient(int clientId)
        {
            List<ILobbyTeamState> result = new List<ILobbyTeamState>();
            // Skips lobby teams that have no matching network team. The result is empty, never
            // null, when nothing matches.
            if(_state != null)
            {
                foreach (var team in _state.Teams)
                {
                    var networkTeam = GetNetworkTeam(team.Id);
                    if (networkTeam != null && networkTeam.ControlledByClient(clientId))
                    {
                        result.Add(team);
                    }
                }
            }
            return result.ToArray();
        }

        public bool IsClientInTeam(int teamId, int clientId)
        {
            var team = GetNetworkTeam(teamId);
            if (team == null)
            {
                return false;
            }

            return team.ControlledByClient(clientId);
        }

        public int GetClientForTeam(int teamId)
        {
            return GetNetworkTeam(teamId)?.Client ?? -1;
        }

        /// <summary>
        /// A team counts as occupied when its client id is zero or more, since GetClientForTeam
        /// gives -1 for a missing team.
        /// </summary>
        public bool HasClient(int teamId)
        {
            return GetClientForTeam(teamId) >= 0;
        }

        public int[] GetAllClients()
        {
            return _game.client.Players.All.Select(x => x.ClientID).ToArray();
        }

        public string GetClientName(int clientId)
        {
            // Returns null when no player has this id.
            return _game.client.Players.All.FirstOrDefault(x => x.ClientID == clientId)?.Name;
        }

        /// <summary>
        /// This was added for the following scenario: If a map is selected in the lobby with only one slot for the player to join as a commander
        /// Then the player shouldn't have the option to change his team to join as spectator
        /// </summary>
        /// <returns>True if the map has exactly one team slot that is not a forced AI</returns>
        public bool HasSingleHumanPlayerTeamSlot()
        {
            // Count teams that are not forced AIs
            int humanSlotCount = 0;

            ILobbyTeamState[] lobbyTeams = AllTeams;
            int totalPlayerCount = CurrentMap.GetTotalPlayerCount();
            // Only the first GetTotalPlayerCount lobby teams are counted. Example: with three
            // teams where team 1 is a forced AI, a player count of 3 gives two human slots and
            // false, while a player count of 2 gives one slot and true.
            for (int i = 0; i < lobbyTeams.Length && i < totalPlayerCount; i++)
            {
                // Reads ForcedAis from _state.CurrentMap, the same value that CurrentMap returns.
                // An entry counts only when IsForced is set.
                bool isForcedAITeam = _state.CurrentMap.ForcedAis.Any(fa => fa.IsForced
                                                                            && fa.Team == lobbyTeams[i].Id);

                if (isForcedAITeam) continue;

                humanSlotCount++;
                if (humanSlotCount > 1)
                {
                    return false;
                }
            }

            if(humanSlotCount == 1)
            {
                return true;
            }

            return false;
        }

        public string Serialize()
        {
            return _jsonSerializer.ToJson(_state);
        }

        public void Deserialize(string json)
        {
            _jsonSerializer.FromJsonOverwrite(json, _state);
        }
    }
}
