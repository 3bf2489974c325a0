/*
 * Builds the starting lobby state for a battle-only match. SetupTeams resets the first two server
 * teams and records both as human-controlled, then GetRandomLevel picks one battle map from the
 * plains and woods levels available to the current debug content profile. Create completes its
 * Async before returning it, so no work is left pending for the caller.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Client.Settings;

namespace SongsOfConquest.Common.BattleOnly
{
    [System.Obsolete]
    public class BattleOnlyStateCreationSettings
    {
        public BattleOnlyArmyDefinition PlayerArmy;
        public BattleOnlyArmyDefinition AiArmy;
    }

    public class BattleOnlyLobbyStateFactory : IBattleOnlyLobbyStateFactory
    {
        private readonly IInternalLevelSerializer _internalLevelSerializer;
        private readonly IClientSettings _clientSettings;

        public BattleOnlyLobbyStateFactory(
            IInternalLevelSerializer internalLevelSerializer, IClientSettings clientSettings)
        {
            _internalLevelSerializer = internalLevelSerializer;
            _clientSettings = clientSettings;
        }
        
        /// <summary>
        /// The Async is completed here, before it is returned, so everything in Create runs
        /// synchronously.
        /// </summary>
        public Async<BattleOnlyLobbyState> Create(IGame game)
        {
            var async = new Async<BattleOnlyLobbyState>();

            var lobbyState = new BattleOnlyLobbyState();
            
            SetupTeams(game, lobbyState);

            lobbyState.MapSelection = GetRandomLevel();
            
            async.Complete(lobbyState);

            return async;
        }

        /// <summary>
        /// Gathers the plains and woods level names for the debug content profile, tags each with
        /// its level type, and picks one entry from the combined list.
        /// </summary>
        private BattleOnlyMapSelection GetRandomLevel()
        {
            var contentProfile = _clientSettings.Debug.ContentProfile;
            var levels = new System.Collections.Generic.List<(LevelType type, string name)>();

            levels.AddRange(_internalLevelSerializer.GetAll(
                LevelType.Battle_Plains, contentProfile).Select(l => (LevelType.Battle_Plains, l)));
            
            levels.AddRange(_internalLevelSerializer.GetAll(
                LevelType.Battle_Woods, contentProfile).Select(l => (LevelType.Battle_Woods, l)));

            // The cast to uint happens before the multiplication, so the seed is the whole seconds
            // times 1024: at 3.7 seconds the seed is 3 * 1024 = 3072, and it changes only once per
            // second.
            var (type, name) = levels.Random(
                (uint)UnityEngine.Time.realtimeSinceStartup * 1024);
            return new BattleOnlyMapSelection
            {
                type = type,
                name = name,
            };
        }

        /// <summary>
        /// Only team indices 0 and 1 are touched; each is cleared on the server and gets a fresh
        /// lobby entry with AI off.
        /// </summary>
        private void SetupTeams(IGame game, BattleOnlyLobbyState lobbyState)
        {
            //let's just reset the team system first
            lobbyState.Teams.Clear();

            var teams = game.server.Teams;
            for (int i = 0; i < 2; i++)
            {
                var team = teams.Get(i);
                teams.ClearTeam(team.TeamID);
                
                var teamState = new BattleOnlyLobbyTeamState()
                {
                    Id = team.TeamID, 
                    AiMode = AiMode.Off, 
                };

                // The flag is derived from AiMode, which is always Off here, so both teams end up
                // marked as not computer-controlled.
                teams.SetComputerControlled(team.TeamID, teamState.AiMode != AiMode.Off);
                
                lobbyState.Teams.Add(teamState);
            }
        }
    }
}
