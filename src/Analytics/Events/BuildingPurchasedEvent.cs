/*
 * Defines the payload of the building-purchase analytics event. Its public fields are the values
 * sent under the event key, and the attributes on each field give an example value or the enum the
 * string comes from, plus a description.
 */
using Fennelia.Analytics;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when a building is purchased")]
    public class BuildingPurchasedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Fixed event name shared by every instance.
        /// </summary>
        public override string key => $"building_purchased";
        
        [LavaAnalyticsInfo("The name of a building")]
        public string building_name;

        [LavaAnalyticsInfo("The level of a building")]
        public int building_level;
        
        /// <summary>
        /// Holds the faction type's name as a string rather than the enum itself, with the enum
        /// type given as the source of valid values.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SongsOfConquest.FactionTypes))]
        [LavaAnalyticsComment("The faction of the owner of a building")]
        public string building_faction;
        
        /// <summary>
        /// Filled with the number of identical purchases in a game phase when grouped by
        /// TryCollectAllFromGame, or 1 by default.
        /// </summary>
        [LavaAnalyticsInfo("The amount of something")]
        public int amount;
        
        /// <summary>
        /// Starts as "unset", so an event that is never assigned a mode still carries a non-null
        /// value.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Gamestate.AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";
        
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
        
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
    }
}
