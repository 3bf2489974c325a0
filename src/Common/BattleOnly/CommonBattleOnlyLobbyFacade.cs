/*
 * Base for the client and server lobby facades in battle-only games, wrapping a shared lobby state
 * object, the game's networking managers and a command facade. Team layout and map choice come
 * from the lobby state, while team ownership and player names come from the client team and player
 * managers. Serialize and Deserialize move the whole lobby state as JSON. Subclasses supply the
 * local client id and narrower command and team-manager types.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.BattleOnly
{
    public abstract class CommonBattleOnlyLobbyFacade : ICommonBattleOnlyLobbyFacade
    {
        #region Fields

        protected IBattleOnlyLobbyState _state;
        protected IJsonSerializer _jsonSerializer;
        protected IGame _game;
        
        #endregion Fields

        #region Properties

        public abstract int LocalClientId { get; }
        public List<IBattleOnlyLobbyTeamState> AllTeams => _state.Teams;
        public bool IsHosting => _game.isHosting;
        public ITeamManager NetworkTeamManager   => _game.client.Teams;
        public IClientPlayerManager NetworkPlayerManager => _game.client.Players;
        public ICommonCommandsBattleOnlyLobbyFacade Commands { get; private set; }

        #endregion Properties

        #region Public Methods
        
        public IBattleOnlyLobbyTeamState GetTeamState(int teamId)
        {
            // Returns null when no team state has this id.
            return _state.Teams.FirstOrDefault(x => x.Id == teamId);
        }

        public BattleOnlyMapSelection GetMapSelection()
        {
            return _state.MapSelection;
        }

        public int GenerateUniqueId()
        {
            return _state.GenerateUniqueId();
        }
        
        #endregion Public Methods

        #region LifeCycle

        public CommonBattleOnlyLobbyFacade(IBattleOnlyLobbyState state, IJsonSerializer jsonSerializer, IGame game, ICommonCommandsBattleOnlyLobbyFacade commandsFacade)
        {
            _state = state;
            _jsonSerializer = jsonSerializer;
            _game = game;
            Commands = commandsFacade;
        }

        #endregion LifeCycle

        public Common.Map.MapFormat LoadMap()
        {
            // Loads the map named by the current map selection through a level serializer resolved
            // from the server context's container.
            return _game.server.Context.Container.Resolve<IInternalLevelSerializer>().Load(_state.MapSelection.type, _state.MapSelection.name, true);
        }

        public ITeam GetNetworkTeam(int teamId)
        {
            // Returns null when no network team has this id; the helpers below turn that into
            // false or -1.
            return _game.client.Teams.All.FirstOrDefault(x => x.TeamID == teamId);
        }
        
        public bool IsClientInTeam(int teamId, int clientId)
        {
            ITeam team = GetNetworkTeam(teamId);
            if (team == null)
            {
                return false;
            }

            return team.ControlledByClient(clientId);
        }

        public int GetClientForTeam(int teamId)
        {
            ITeam team = GetNetworkTeam(teamId);
            return team != null ? team.Client : -1;
        }

        public bool HasClient(int teamId)
        {
            // A missing team yields -1 from GetClientForTeam, so HasClient is false for unknown
            // team ids.
            return GetClientForTeam(teamId) >= 0;
        }

        public int[] GetAllClients()
        {
            return _game.client.Players.All.Select(x => x.ClientID).ToArray();
        }

        public string GetClientName(int clientId)
        {
            // Returns null when no player has this client id.
            return _game.client.Players.All.FirstOrDefault(x => x.ClientID == clientId)?.Name;
        }

        public string Serialize()
        {
            return _jsonSerializer.ToJson(_state);
        }

        public void Deserialize(string json)
        {
            // Fills the existing state object instead of replacing the _state reference, so
            // everything holding that same object sees the new values.
            _jsonSerializer.FromJsonOverwrite(json, _state);
        }
    }
}
