/*
 * Defines the payload sent when a wielder purchase is reported. Each public field is one event
 * property, and the attributes describe it: a type argument names the type whose values the string
 * holds, while string arguments list sample or allowed values. WielderEventsManager.Purchase fills
 * every field.
 */
using Fennelia.Analytics;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when a wielder is purchased")]
    public class WielderPurchasedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Fixed event name exposed through the base class's key property.
        /// </summary>
        public override string key => "wielder_purchased";

        [LavaAnalyticsInfo("The name of a wielder")]
        public string wielder_name;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.FactionTypes))]
        [LavaAnalyticsComment("The faction of a wielder")]
        public string wielder_faction;

        /// <summary>
        /// Copied unaltered from the birth number given to WielderEventsManager.Purchase.
        /// </summary>
        [LavaAnalyticsInfo("Was this wielder purchased early or late in the game?")]
        public int wielder_birth_number;

        /// <summary>
        /// Number of identical purchases when collected from statistics, or 1 when Purchase is
        /// called with its default.
        /// </summary>
        [LavaAnalyticsInfo("The amount of something")]
        public int amount;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Adventure.GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;

        [LavaAnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;

        [LavaAnalyticsInfo("True", "False")]
        [LavaAnalyticsComment("Is the map a randomly generated one?")]
        public bool is_randomly_generated_map;

        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Gamestate.AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";

        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }
}
