using Fennelia.Analytics;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using System;

namespace Analytics.Events
{
    /// <summary>
    /// This event is fired when a troop is purchased
    /// </summary>
    [LavaAnalyticsComment("This event is fired when a troop is purchased")]
    [System.Serializable]
    public class TroopPurchasedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// The key is the event name the backend receives, and changing it splits the data into a
        /// new event stream.
        /// </summary>
        public override string key => "troop_purchased";

        /// <summary>
        /// The name of a troop
        /// </summary>
        [LavaAnalyticsInfo("The name of a troop")]
        public string troop_name;

        /// <summary>
        /// The upgrade type of a troop
        /// </summary>
        [LavaAnalyticsInfo("The upgrade type of a troop")]
        public string troop_upgrade_type;

        /// <summary>
        /// The faction of a troop
        /// </summary>
        [LavaAnalyticsInfo(typeof(FactionTypes))]
        [LavaAnalyticsComment("The faction of a troop")]
        public string troop_faction;

        /// <summary>
        /// The amount of something
        /// </summary>
        [LavaAnalyticsInfo("The amount of something")]
        public int amount;

        /// <summary>
        /// The phase of the game as indicated by the AI system (based on player's total income)
        /// </summary>
        [LavaAnalyticsInfo(typeof(GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;

        /// <summary>
        /// The map the current game is being played on
        /// </summary>
        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;

        /// <summary>
        /// Is the map a randomly generated one?
        /// </summary>
        [LavaAnalyticsInfo("True", "False")]
        [LavaAnalyticsComment("Is the map a randomly generated one?")]
        public bool is_randomly_generated_map;

        /// <summary>
        /// The game-mode of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";

        /// <summary>
        /// The type of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;

        /// <summary>
        /// The general experience of the client
        /// </summary>
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }

    /// <summary>
    /// This event is fired when a troop is upgraded
    /// </summary>
    [LavaAnalyticsComment("This event is fired when a troop is upgraded")]
    [System.Serializable]
    public class TroopUpgradedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// The key is the event name the backend receives, and it is what tells an upgrade apart
        /// from a purchase, since the two events have identical fields.
        /// </summary>
        public override string key => "troop_upgraded";

        /// <summary>
        /// The name of a troop
        /// </summary>
        [LavaAnalyticsInfo("The name of a troop")]
        public string troop_name;

        /// <summary>
        /// The upgrade type of a troop
        /// </summary>
        [LavaAnalyticsInfo("The upgrade type of a troop")]
        public string troop_upgrade_type;

        /// <summary>
        /// The faction of a troop
        /// </summary>
        [LavaAnalyticsInfo(typeof(FactionTypes))]
        [LavaAnalyticsComment("The faction of a troop")]
        public string troop_faction;

        /// <summary>
        /// The amount of something
        /// </summary>
        [LavaAnalyticsInfo("The amount of something")]
        public int amount;

        /// <summary>
        /// The phase of the game as indicated by the AI system (based on player's total income)
        /// </summary>
        [LavaAnalyticsInfo(typeof(GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;

        /// <summary>
        /// The map the current game is being played on
        /// </summary>
        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;

        /// <summary>
        /// Is the map a randomly generated one?
        /// </summary>
        [LavaAnalyticsInfo("True", "False")]
        [LavaAnalyticsComment("Is the map a randomly generated one?")]
        public bool is_randomly_generated_map;

        /// <summary>
        /// The game-mode of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";

        /// <summary>
        /// The type of this game
        /// </summary>
        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;

        /// <summary>
        /// The general experience of the client
        /// </summary>
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }
}
