/*
 * Declares serializable payload classes for game start and game end analytics, in a server-side
 * and a client-side form. The end classes inherit from the start classes, so an end event carries
 * every start field plus its own, and a field added to a start class also appears in the matching
 * end event. Each class overrides key to supply its event name. The attributes attach a
 * description and sample values to classes and fields. None of the classes hold logic; callers
 * fill the public fields before sending.
 */
using Fennelia.Analytics;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace Analytics.Events
{
    /// <summary>
    /// Base class of GameEndedServerEvent, so every field here is also sent at game end. Its own
    /// key is replaced there.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired by the hosting server when a new game starts from scratch.")]
    public class GameStartedServerEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// A fixed name that tells this event apart from the others. Because GameEndedServerEvent
        /// overrides key, an instance of that subclass never reports this name.
        /// </summary>
        public override string key { get { return "game_started_server"; } }

        [LavaAnalyticsComment("The name of the current social platform"), LavaAnalyticsInfo("Steam, Epic, Gog")]
        public string social_platform_name;
        [LavaAnalyticsComment("The name of the current platform"), LavaAnalyticsInfo("Windows, MacOS, Steam Deck")]
        public string platform_name;
        /// <summary>
        /// GameStartedClientEvent has a field of the same name, so server and client events of one
        /// game can carry the same identifier value.
        /// </summary>
        [LavaAnalyticsComment("The unique identifier of this game"), LavaAnalyticsInfo("C63DLVXA3AZE")]
        public string save_game_id;
        [LavaAnalyticsComment("The average ELO-rating of all human players in this game"), LavaAnalyticsInfo(1786)]
        public int game_elo_rating;

        [LavaAnalyticsComment("The game-mode of this game"), LavaAnalyticsInfo(typeof(AdventureGameMode))]
        public string game_mode = "unset";

        [LavaAnalyticsComment("The type of this game"), LavaAnalyticsInfo(typeof(GameType))]
        public string game_type;
        [LavaAnalyticsComment("The map the current game is being played on"), LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        public string map;
        [LavaAnalyticsComment("The map tag"), LavaAnalyticsInfo(typeof(MapTag))]
        public string map_tag;
        /// <summary>
        /// The field is a bool, while the sample values are given as the strings "True" and
        /// "False".
        /// </summary>
        [LavaAnalyticsComment("Is the map a randomly generated one?"), LavaAnalyticsInfo("True", "False")]
        public bool is_randomly_generated_map;
        /// <summary>
        /// human_team_count and ai_team_count are separate counts, one for human-controlled teams
        /// and one for AI teams.
        /// </summary>
        [LavaAnalyticsComment("The number of teams currently controlled by human players"), LavaAnalyticsInfo(2)]
        public int human_team_count;
        [LavaAnalyticsComment("The number of teams currently controlled by the AI"), LavaAnalyticsInfo(1)]
        public int ai_team_count;
        [LavaAnalyticsComment("Which region is this game hosted in?"), LavaAnalyticsInfo(typeof(Fennelia.Networking.NetworkRegion))]
        public string region;
        [LavaAnalyticsComment("Was this game hosted as a public game? (Only applicable for online games!)"), LavaAnalyticsInfo("True", "False")]
        public bool public_game;

        [LavaAnalyticsComment("Are quick battles forced during this game?"), LavaAnalyticsInfo(typeof(ForceQuickBattleSetting))]
        public string force_quick_battles;
        [LavaAnalyticsComment("Are random events disabled during this game?")]
        public bool disable_random_events;
        [LavaAnalyticsComment("Indicates if players started with more or less resources"), LavaAnalyticsInfo(typeof(DefaultMultiplier))]
        public string resources_multiplier;
        [LavaAnalyticsComment("Indicates if dwellings started with more or less troops than normal"), LavaAnalyticsInfo(typeof(DefaultMultiplier))]
        public string dwelling_multiplier;
        [LavaAnalyticsComment("Modifies the starting size of hostile armies"), LavaAnalyticsInfo(typeof(HostileInitialSize))]
        public string hostile_initial_size;
        [LavaAnalyticsComment("The rate at which hostile armies grow each interval"), LavaAnalyticsInfo(typeof(HostileGrowthSpeed))]
        public string hostile_growth_rate;
        [LavaAnalyticsComment("The number of wielders allowed by each team during this game (zero means there is no cap)")]
        public int wielder_cap;
        [LavaAnalyticsComment("Is this game starting out with simultaneous turns?"), LavaAnalyticsInfo(true)]
        public bool simultaneous_turns;
        [LavaAnalyticsComment("If true, human players will take turn in taking control the neutral armies when they're attacked by other players")]
        public bool humans_fight_for_hostiles;
        [LavaAnalyticsComment("The win condition of the current map"), LavaAnalyticsInfo(typeof(AdventureWinCondition))]
        public string win_condition;
        [LavaAnalyticsComment("The general experience of the client"), LavaAnalyticsInfo(typeof(ClientExperience))]
        public string client_experience;
        [LavaAnalyticsComment("The difficulty of the AI if applicable"), LavaAnalyticsInfo(typeof(AiDifficulty))]
        public string ai_difficulty;
        [LavaAnalyticsComment("How many full adventure games have this player played before?"), LavaAnalyticsInfo(8)]
        public int game_count;
        [LavaAnalyticsComment("How many humans players are in partnerships with two or more players?"), LavaAnalyticsInfo(2)]
        public int humans_in_partnerships;
        [LavaAnalyticsComment("How many computer players are in partnerships with two or more players?"), LavaAnalyticsInfo(3)]
        public int computers_in_partnerships;
        /// <summary>
        /// Because GameEndedServerEvent inherits this field, the end event also reports how often
        /// the game was loaded.
        /// </summary>
        [LavaAnalyticsComment("How many times have this game been loaded?"), LavaAnalyticsInfo(0)]
        public int load_count;
    }

    /// <summary>
    /// Base class of GameEndedClientEvent, so each field here is also sent when the game ends for
    /// that client.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired for each human client, when a new game starts from scratch.")]
    public class GameStartedClientEvent : LavaAnalyticsEvent
    {
        public override string key { get { return "game_started_client"; } }

        [LavaAnalyticsComment("The game-mode of this game"), LavaAnalyticsInfo(typeof(AdventureGameMode))]
        public string game_mode = "unset";
        [LavaAnalyticsComment("The unique identifier of this game"), LavaAnalyticsInfo("C63DLVXA3AZE")]
        public string save_game_id;

        [LavaAnalyticsComment("The type of this game"), LavaAnalyticsInfo(typeof(GameType))]
        public string game_type;
        [LavaAnalyticsComment("The map the current game is being played on"), LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        public string map;
        [LavaAnalyticsComment("Is the map a randomly generated one?"), LavaAnalyticsInfo("True", "False")]
        public bool is_randomly_generated_map;
        [LavaAnalyticsComment("The faction of this player"), LavaAnalyticsInfo(typeof(FactionTypes))]
        public string faction;
        [LavaAnalyticsComment("The name of the wielder this team started with"), LavaAnalyticsInfo("Cecilia", "Gnaw", "Brother Hillar", "Everthink")]
        public string starting_wielder;
        [LavaAnalyticsComment("The win condition of the current map"), LavaAnalyticsInfo(typeof(AdventureWinCondition))]
        public string win_condition;
        [LavaAnalyticsComment("The general experience of the client"), LavaAnalyticsInfo(typeof(ClientExperience))]
        public string client_experience;
        [LavaAnalyticsComment("The team color chosen by this client"), LavaAnalyticsInfo(typeof(TeamColor))]
        public string team_color;
        [LavaAnalyticsComment("The name of the input controller method used by this client"), LavaAnalyticsInfo("KeyboardMouse", "Gamepad")]
        public string input_method;
        [LavaAnalyticsComment("What type of gamepad is this client using?"), LavaAnalyticsInfo("None", "Xbox360", "XboxOne", "SwitchProController", "SwitchNPad", "PlayStation", "SteamDeck")]
        public string gamepad_type;
        /// <summary>
        /// These partnership counts are per client, unlike the two same-named fields in
        /// GameStartedServerEvent, whose descriptions cover all players of the game.
        /// </summary>
        [LavaAnalyticsComment("How many human players are in partnerships with this player?"), LavaAnalyticsInfo(3)]
        public int humans_in_partnerships;
        [LavaAnalyticsComment("How many computer players are in partnerships with this player?"), LavaAnalyticsInfo(3)]
        public int computers_in_partnerships;
    }

    /// <summary>
    /// Adds only turn_count and minutes_passed to the server start fields. DisconnectEvent and the
    /// campaign end event use the same two names.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired by the hosting server when a game is ended.")]
    public class GameEndedServerEvent : GameStartedServerEvent
    {
        /// <summary>
        /// Replaces "game_started_server", so an ended game is reported under its own name even
        /// though it carries all the start fields.
        /// </summary>
        public override string key { get { return "game_ended_server"; } }

        [LavaAnalyticsComment("How many turns did it take before map ended?"), LavaAnalyticsInfo(32)]
        public int turn_count;
        [LavaAnalyticsComment("The number of minutes it took for this game to end?"), LavaAnalyticsInfo(30)]
        public int minutes_passed;
    }

    /// <summary>
    /// Adds per-team statistics to the client start fields. Several names, such as
    /// greatest_army_value, battle_count, max_gold_income and last_battle_location, match fields
    /// that CampaignEventManager fills from team statistics for its end event.
    /// </summary>
    [System.Serializable, LavaAnalyticsComment("This event is fired for each human client when a game is ended.")]
    public class GameEndedClientEvent : GameStartedClientEvent
    {
        /// <summary>
        /// Replaces "game_started_client" in the same way as the server end event.
        /// </summary>
        public override string key { get { return "game_ended_client"; } }

        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)"), LavaAnalyticsInfo(typeof(GamePhase))]
        public string ai_system_game_phase;
        [LavaAnalyticsComment("How did the game end for this player?"), LavaAnalyticsInfo(typeof(GameOverReason))]
        public string game_over_reason;
        [LavaAnalyticsComment("What was the value of the greatest army of this team?"), LavaAnalyticsInfo(12345)]
        public int greatest_army_value;
        [LavaAnalyticsComment("How many battles did this team participate in?"), LavaAnalyticsInfo(5)]
        public int battle_count;
        /// <summary>
        /// Holds a whole-number percentage. CampaignEventManager fills a field of the same name
        /// from GetBattleWinPercent.
        /// </summary>
        [LavaAnalyticsComment("How many percent of its battles did this team win?"), LavaAnalyticsInfo(10, 50, 75, 100)]
        public int battle_win_ratio;
        [LavaAnalyticsComment("How many percent of this teams battles were quick battles?"), LavaAnalyticsInfo(10, 50, 75, 100)]
        public int battle_quick_battle_ratio;
        [LavaAnalyticsComment("The greatest gold income during the game for this team?"), LavaAnalyticsInfo(12345)]
        public int max_gold_income;
        [LavaAnalyticsComment("The greatest amount of unspent gold during the game for this team?"), LavaAnalyticsInfo(12345)]
        public int max_gold_unspent;
        [LavaAnalyticsComment("The number of random events this team have triggered"), LavaAnalyticsInfo(13)]
        public int random_event_count;
        /// <summary>
        /// A string rather than a coordinate type. CampaignEventManager builds its same-named field
        /// as x, the letter x, then y.
        /// </summary>
        [LavaAnalyticsComment("The location of the last battle of this team"), LavaAnalyticsInfo("17x31")]
        public string last_battle_location;
        [LavaAnalyticsComment("The name of the last battle encounter of this team"), LavaAnalyticsInfo("Bad-guys")]
        public string last_battle_encounter_name;
        [LavaAnalyticsComment("The maximum number of alive wielders of this team"), LavaAnalyticsInfo(30)]
        public int greatest_wielder_count;
        [LavaAnalyticsComment("The maximum number of towns or settlements this team has owned at the same time"), LavaAnalyticsInfo(12)]
        public int greatest_town_or_settlement_count;
        /// <summary>
        /// The six alltime fields hold one total per resource type, each as a separate int.
        /// </summary>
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
        /// The last field of the client end event; it counts how often the team used beacons to
        /// teleport.
        /// </summary>
        [LavaAnalyticsComment("How many times did this team use beacons as a teleport?"), LavaAnalyticsInfo(5)]
        public int beacon_teleport_count;
    }
}
