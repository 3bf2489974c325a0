/*
 * Defines the payloads for the analytics events sent when a campaign map starts and when it ends.
 * Both carry the campaign identifier, progress, difficulty, type and client experience. The end
 * event adds the game-over reason, the turn count and per-team summaries of armies, battles, gold,
 * wielders, time and load count. Each attribute gives either an example value or the enum the
 * string is taken from, together with a description.
 */
using Fennelia.Analytics;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when a new campaign map is started.")]
    public class CampaignMapStartedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Fixed event name that separates this payload from the end event.
        /// </summary>
        public override string key => "campaign_map_started_event";
        
        /// <summary>
        /// Although it is a string, its values are documented as coming from the faction types
        /// enum.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SongsOfConquest.FactionTypes))]
        [LavaAnalyticsComment("The identifier of the campaign")]
        public string campaign_identifier;

        /// <summary>
        /// The attribute argument is an example value for the field.
        /// </summary>
        [LavaAnalyticsInfo(1)]
        [LavaAnalyticsComment("Which map in the campaign sequence is it?")]
        public int campaign_progress;

        /// <summary>
        /// Enum-backed fields are sent as strings, and the attribute names the enum whose names are
        /// valid.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Campaign.CampaignDifficulty))]
        [LavaAnalyticsComment("The difficulty of the campaign map")]
        public string campaign_difficulty;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Campaign.CampaignType))]
        [LavaAnalyticsComment("Is this a default or custom campaign")]
        public string campaign_type;
        
        /// <summary>
        /// The attribute lists sample values from zero to four.
        /// </summary>
        [LavaAnalyticsInfo(0, 1, 2, 3, 4)]
        [LavaAnalyticsComment("Indicates in what order campaigns are started. Zero means that this was NOT the first time started.")]
        public int campaign_start_order;
        
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }
    
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when a campaign map is ended.")]
    public class CampaignMapEndedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Fixed event name for the end event; the first five fields mirror CampaignMapStartedEvent
        /// so that both events can be matched.
        /// </summary>
        public override string key => "campaign_map_ended_event";
        
        [LavaAnalyticsInfo(typeof(SongsOfConquest.FactionTypes))]
        [LavaAnalyticsComment("The identifier of the campaign")]
        public string campaign_identifier;

        [LavaAnalyticsInfo(1)]
        [LavaAnalyticsComment("Which map in the campaign sequence is it?")]
        public int campaign_progress;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Campaign.CampaignDifficulty))]
        [LavaAnalyticsComment("The difficulty of the campaign map")]
        public string campaign_difficulty;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Campaign.CampaignType))]
        [LavaAnalyticsComment("Is this a default or custom campaign")]
        public string campaign_type;
        
        /// <summary>
        /// Sent as the name of a GameOverReason value.
        /// </summary>
        [LavaAnalyticsInfo(typeof(GameOverReason))]
        [LavaAnalyticsComment("Why did the map end?")]
        public string game_over_reason;
        
        [LavaAnalyticsInfo(32)]
        [LavaAnalyticsComment("How many turns did it take before map ended?")]
        public int turn_count;
        
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;

        [LavaAnalyticsInfo(12345)]
        [LavaAnalyticsComment("What was the value of the greatest army of this team?")]
        public int greatest_army_value;
        
        [LavaAnalyticsInfo(5)]
        [LavaAnalyticsComment("How many battles did this team participate in?")]
        public int battle_count;
        
        /// <summary>
        /// Stored as a whole-number percentage, so fractions of a percent are lost; the attribute
        /// lists sample values up to 100.
        /// </summary>
        [LavaAnalyticsInfo(10, 50, 75, 100)]
        [LavaAnalyticsComment("How many percent of its battles did this team win?")]
        public int battle_win_ratio;
        
        /// <summary>
        /// Also a whole-number percentage, here of quick battles among all of the team's battles.
        /// </summary>
        [LavaAnalyticsInfo(10, 50, 75, 100)]
        [LavaAnalyticsComment("How many percent of this teams battles were quick battles?")]
        public int battle_quick_battle_ratio;
        
        [LavaAnalyticsInfo(12345)]
        [LavaAnalyticsComment("The greatest gold income during the game for this team?")]
        public int max_gold_income;
       
        [LavaAnalyticsInfo(12345)]
        [LavaAnalyticsComment("The greatest amount of unspent gold during the game for this team?")]
        public int max_gold_unspent;
        
        [LavaAnalyticsInfo(8)]
        [LavaAnalyticsComment("The level of this teams best wielder")]
        public int best_wielder_level;
        
        [LavaAnalyticsInfo(8)]
        [LavaAnalyticsComment("The command stat of this teams best wielder")]
        public int best_wielder_command;
        
        [LavaAnalyticsInfo(30)]
        [LavaAnalyticsComment("The number of minutes it took for this game to end?")]
        public int minutes_passed;

        /// <summary>
        /// The location is sent as text, and the example joins two numbers with an x.
        /// </summary>
        [LavaAnalyticsInfo("17x31")]
        [LavaAnalyticsComment("The location of the last battle of this team")]
        public string last_battle_location;

        [LavaAnalyticsInfo("Bad-guys")]
        [LavaAnalyticsComment("The name of the last battle encounter of this team")]
        public string last_battle_encounter_name;

        /// <summary>
        /// Zero is the sample value.
        /// </summary>
        [LavaAnalyticsInfo(0)]
        [LavaAnalyticsComment("How many times have this game been loaded?")]
        public int load_count;
    }
}
