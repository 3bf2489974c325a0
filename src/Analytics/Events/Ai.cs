/*
 * Reports the end of player-versus-AI matches to analytics. When a map ends, AiEventManager asks
 * AnalyticsUtilities to classify the game and stops unless the type is PlayerVsAi. Otherwise it
 * fills an AiMatchEvent from the adventure's level, teams and elapsed time, adds the client's
 * experience tier, and hands the event to ILavaAnalytics as a significant event.
 */
using System;
using System.Linq;
using Fennelia.Analytics;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace Analytics.Events
{
    /// <summary>
    /// Serializable payload whose lowercase field names are the reported fields. The attributes on
    /// each field give its sample or allowed values and a short description.
    /// </summary>
    [Serializable]
    [LavaAnalyticsComment("Fired when a player vs ai match ends.")]
    public class AiMatchEvent : LavaAnalyticsEvent 
    {
        /// <summary>
        /// Event name under which every instance of this payload is sent.
        /// </summary>
        public override string key => "ai_match_event";

        [LavaAnalyticsInfo(typeof(GameType))]	
        [LavaAnalyticsComment("The type of this game")]	
        public string game_type;

        /// <summary>
        /// Keeps "unset" only if a sender never assigns it; MapEnded always sets it.
        /// </summary>
        [LavaAnalyticsInfo(typeof(AdventureGameMode))]	
        [LavaAnalyticsComment("The game-mode of this game")]	
        public string game_mode = "unset";

        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]	
        [LavaAnalyticsComment("The map the current game is being played on")]	
        public string map;
        
        [LavaAnalyticsInfo("True", "False")]	
        [LavaAnalyticsComment("Is the map a randomly generated one?")]	
        public bool is_randomly_generated_map;

        [LavaAnalyticsInfo(typeof(AdventureWinCondition))]	
        [LavaAnalyticsComment("The win condition of the current map")]	
        public string win_condition;
        
        [LavaAnalyticsInfo(typeof(GameOverReason))]	
        [LavaAnalyticsComment("How did the game end for this player?")]	
        public string game_over_reason;

        [LavaAnalyticsInfo(typeof(FactionTypes))]	
        [LavaAnalyticsComment("The faction of the campaign")]	
        public string faction;
        
        [LavaAnalyticsInfo(32)]	
        [LavaAnalyticsComment("How many turns did it take before map ended?")]	
        public int turn_count;
        
        [LavaAnalyticsInfo(30)]	
        [LavaAnalyticsComment("The number of minutes it took for this game to end?")]	
        public int minutes_passed;
        
        [LavaAnalyticsInfo(typeof(ClientExperience))]	
        [LavaAnalyticsComment("The general experience of the client")]	
        public string client_experience;
        
        [LavaAnalyticsInfo(typeof(AiDifficulty))]	
        [LavaAnalyticsComment("The difficulty of the AI if applicable")]	
        public string ai_difficulty;

        [LavaAnalyticsInfo(1)]	
        [LavaAnalyticsComment("The number of teams currently controlled by the AI")]	
        public int ai_team_count;
    }

    /// <summary>
    /// Created at startup by the installer and reached through IAiEvents. It holds no state beyond
    /// its two injected services.
    /// </summary>
    public class AiEventManager : IAiEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;
        
        public AiEventManager(ILavaAnalytics lavaAnalytics, AnalyticsUtilities utilities)
        {
            _lavaAnalytics = lavaAnalytics;
            _utilities = utilities;
        }

        /// <summary>
        /// teamId selects the team whose faction is reported, while reason and condition are passed
        /// through as text.
        /// </summary>
        public void MapEnded(IGame game, ICommonAdventureFacade adventureFacade, int teamId, GameOverReason reason,
            string condition)
        {
            var type = _utilities.GetGameType(adventureFacade);

            // Every other game type, including the cooperative games against AI, sends nothing.
            if (type != GameType.PlayerVsAi)
                return;
            
            // Picks the highest difficulty among AI teams. PlayerVsAi needs at least one
            // non-neutral AI team, so First always has an element here.
            var mode = adventureFacade.Teams.All.Where(x => x.IsAiPlayer()).Select(x => x.AiDifficulty).OrderByDescending(x => x).First();
            var map = adventureFacade.Level.GetMap();
            var team = adventureFacade.Teams.Get(teamId);
            // Runs inside the Unity editor report "Debug" instead of the real start mode.
            var gameMode = UnityEngine.Application.isEditor ? "Debug" : adventureFacade.Level.StartInfo.Mode.ToString();

            // minutes_passed uses integer division, so 119 seconds are reported as 1 minute.
            // turn_count is the teams' current turn at the moment the map ends.
            _lavaAnalytics.SendSignificantEvent(new AiMatchEvent
            {
                game_type = type.ToString(),
                game_mode = gameMode,
                map = map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                win_condition = condition,
                client_experience = _utilities.CurrentClientExperience.ToString(),
                faction = new FactionReference(team.FactionIndex).GetAsType().ToString(),
                game_over_reason = reason.ToString(),
                turn_count = adventureFacade.Teams.CurrentTurn,
                minutes_passed = adventureFacade.SecondsPassed / 60,
                ai_difficulty = mode.ToString(),
                ai_team_count = adventureFacade.Teams.AiControlledTeamsCount,
            });
        }
    }
}
