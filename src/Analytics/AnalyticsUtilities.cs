/*
 * Derives two labels for analytics events. One is a player-experience tier based on the number of
 * finished adventure games. The other is a game type based on the level and teams of a running
 * adventure. Both read live settings and state on every call, so nothing is cached between calls.
 */
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace Analytics
{
    public class AnalyticsUtilities
    {
        private readonly IClientSettings _clientSettings;
        private readonly IGameConfig _gameConfig;

        public AnalyticsUtilities(IClientSettings clientSettings, IGameConfig gameConfig)
        {
            _clientSettings = clientSettings;
            _gameConfig = gameConfig;
        }

        /// <summary>
        /// Returns the first tier whose threshold is above the finished-game count, checking
        /// thresholds in rising order. With the defaults, 4 games gives Newbie, 20 gives
        /// Intermediate, and 500 or more gives Elite.
        /// </summary>
        public ClientExperience CurrentClientExperience
        {
            get
            {
                int totalGameCount = _clientSettings.TotalAdventureGamesFinishedCount;
                
                // Thresholds are read from game config on each access and default to 5, 20, 50,
                // 100 and 500.
                if (totalGameCount < _gameConfig.GetValue<int>("analytics.playerExperience.newbie", 5))
                {
                    return ClientExperience.Newbie;
                }

                if (totalGameCount < _gameConfig.GetValue<int>("analytics.playerExperience.beginner", 20))
                {
                    return ClientExperience.Beginner;
                }
                
                if (totalGameCount < _gameConfig.GetValue<int>("analytics.playerExperience.intermediate", 50))
                {
                    return ClientExperience.Intermediate;
                }
                
                if (totalGameCount < _gameConfig.GetValue<int>("analytics.playerExperience.advanced", 100))
                {
                    return ClientExperience.Advanced;
                }
                
                if (totalGameCount < _gameConfig.GetValue<int>("analytics.playerExperience.professional", 500))
                {
                    return ClientExperience.Professional;
                }
                
                return ClientExperience.Elite;
            }
        }

        public GameType GetGameType(ICommonAdventureFacade adventureFacade)
        {
            // A level counts as campaign if either its map type or its start mode says so, and
            // this is checked before any team is examined.
            if (adventureFacade.Level.MapType == LevelType.Campaign)
                return GameType.Campaign;
            
            if (adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign)
                return GameType.Campaign;
            
            // Neutral teams are left out so they count as neither AI nor human participants.
            var teams = adventureFacade.Teams.All.Where(x => !x.GetIsNeutral()).ToArray();
            bool hasAi = teams.Any(x => x.IsAiPlayer());
            bool hasHuman = teams.Any(x => x.IsHumanPlayer());
            // A partnership holding at least two teams marks the game as cooperative. Unlike the
            // team checks above, partnerships are not filtered for neutral teams.
            bool hasPartnerships = adventureFacade.Teams.GetAllPartnerships().Any(x => x.TeamsInPartnership.Length > 1);

            // Example: one human and two AI teams with no shared partnership give PlayerVsAi. With
            // no human teams the result is always one of the AI-vs-AI types.
            if (!hasHuman)
            {
                return hasPartnerships ? GameType.AiVsAiCoop : GameType.AiVsAi;
            }

            if (!hasAi)
            {
                return hasPartnerships ? GameType.PlayerVsPlayerCoop : GameType.PlayerVsPlayer;
            }

            return hasPartnerships ? GameType.PlayerVsAiCoop : GameType.PlayerVsAi;
        }
    }
}
