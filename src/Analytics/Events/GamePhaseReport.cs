/*
 * A GamePhaseReport is filled by ReportGamePhaseOver and sent for one team when it leaves a game
 * phase. Each field pairs a LavaAnalyticsComment description with a LavaAnalyticsInfo giving
 * either sample values or the enum type whose names the string carries. Enum-typed fields are
 * strings because the sender stores ToString() results.
 */
using Fennelia.Analytics;
using SongsOfConquest;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace Analytics.Events
{
    /// <summary>
    /// Sent once per team per phase: by the host for AI teams and by the owning client for humans.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("Fired for each player (including the AI) when one game-phase is over and a new one begins.")]
    public class GamePhaseReport : LavaAnalyticsEvent
    {
        /// <summary>
        /// The name of the GameType value computed by the analytics utilities.
        /// </summary>
        [LavaAnalyticsComment("The type of this game"), LavaAnalyticsInfo(typeof(GameType))]
        public string game_type;

        [LavaAnalyticsComment("The game-mode of this game"), LavaAnalyticsInfo(typeof(AdventureGameMode))]
        public string game_mode = "unset";

        /// <summary>
        /// The map's PathName; the samples show names without path separators.
        /// </summary>
        [LavaAnalyticsComment("The map the current game is being played on"), LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        public string map;

        /// <summary>
        /// Only the first of the map's win conditions, or "None" when the map has none.
        /// </summary>
        [LavaAnalyticsComment("The win condition of the current map"), LavaAnalyticsInfo(typeof(AdventureWinCondition))]
        public string win_condition;

        /// <summary>
        /// Holds "AI" for AI teams, which is not a ClientExperience name, so consumers must expect
        /// it alongside the enum names.
        /// </summary>
        [LavaAnalyticsComment("The general experience of the client"), LavaAnalyticsInfo(typeof(ClientExperience))]
        public string client_experience;

        [LavaAnalyticsComment("The faction of the team"), LavaAnalyticsInfo(typeof(FactionTypes))]
        public string faction;

        /// <summary>
        /// Set to CurrentRound + 1 at send time.
        /// </summary>
        [LavaAnalyticsComment("What turn was this event sent on?"), LavaAnalyticsInfo(32)]
        public int turn_count;

        [LavaAnalyticsComment("What was the value of the greatest army of this team?"), LavaAnalyticsInfo(12345)]
        public int greatest_army_value;

        [LavaAnalyticsComment("How many battles did this team participate in?"), LavaAnalyticsInfo(5)]
        public int battle_count;

        /// <summary>
        /// Holds a percentage from 0 to 100, as the description and samples show, despite the ratio
        /// name.
        /// </summary>
        [LavaAnalyticsComment("How many percent of its battles did this team win?"), LavaAnalyticsInfo(10, 50, 75, 100)]
        public int battle_win_ratio;

        [LavaAnalyticsComment("The greatest gold income during the game for this team?"), LavaAnalyticsInfo(12345)]
        public int max_gold_income;

        [LavaAnalyticsComment("The greatest amount of unspent gold during the game for this team?"), LavaAnalyticsInfo(12345)]
        public int max_gold_unspent;

        [LavaAnalyticsComment("The maximum number of alive wielders of this team"), LavaAnalyticsInfo(30)]
        public int greatest_wielder_count;

        [LavaAnalyticsComment("The maximum number of towns or settlements this team has owned at the same time"), LavaAnalyticsInfo(12)]
        public int greatest_town_or_settlement_count;

        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)"), LavaAnalyticsInfo(typeof(GamePhase))]
        public string ai_system_game_phase;

        /// <summary>
        /// A truncated integer average over up to five recent rounds that had a turn, excluding the
        /// current round; it is 0 when no such round exists.
        /// </summary>
        [LavaAnalyticsComment("The average number of seconds it took for this team to complete a turn"), LavaAnalyticsInfo(30)]
        public int average_turn_duration;

        /// <summary>
        /// Passed through unchanged from the caller; this class does not compute it.
        /// </summary>
        [LavaAnalyticsComment("The average number of seconds this AI spent thinking, from start to when it signalled end turn"), LavaAnalyticsInfo(1.0)]
        public float ai_average_turn_reasoning_duration;

        [LavaAnalyticsComment("Is the map a randomly generated one?"), LavaAnalyticsInfo("True", "False")]
        public bool is_randomly_generated_map;

        /// <summary>
        /// Holds "N/A" for human teams.
        /// </summary>
        [LavaAnalyticsComment("The difficulty of the AI if applicable"), LavaAnalyticsInfo(typeof(AiDifficulty))]
        public string ai_difficulty;

        [LavaAnalyticsComment("How much gold have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_gold;

        [LavaAnalyticsComment("How much wood have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_wood;

        [LavaAnalyticsComment("How much stone have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_stone;

        [LavaAnalyticsComment("How much glimmerweave have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_glimmerweave;

        [LavaAnalyticsComment("How much ancient amber have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_ancientamber;

        [LavaAnalyticsComment("How much celestial ore have this team accumulated in total?"), LavaAnalyticsInfo(9999)]
        public int alltime_celestialore;

        [LavaAnalyticsComment("What level is the wielder with the highest level of this team?"), LavaAnalyticsInfo(10)]
        public int highest_level_wielder;

        /// <summary>
        /// Event identifier under which these reports are sent; changing it separates new reports
        /// from earlier ones.
        /// </summary>
        public override string key => "team_game_phase_report";
    }
}
