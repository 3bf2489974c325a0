/*
 * Declares the payload of the artifact-equipped analytics event, which ArtifactEventsManager.Equip
 * builds for one combination of game phase, commander and artifact. There is not one event per
 * equip action: amount carries how many times that combination was recorded, so a single event can
 * stand for several equips. The other fields tag the event with the map, whether it was randomly
 * generated, the game type, the game mode and the client experience. Enum-valued fields are stored
 * as their ToString names.
 */
using Fennelia.Analytics;
using SongsOfConquest;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired when an artifact is equipped")]
    public class ArtifactEquippedEvent : LavaAnalyticsEvent
    {
        /// <summary>
        /// Filled from the wielder definition's NameKey value.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { "The name of a wielder" })]
        public string wielder_name;
        
        [LavaAnalyticsInfo(typeof(ArtifactTypes))]
        [LavaAnalyticsComment("The name of an artifact")]
        public string artifact_name;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.ArtifactSlot))]
        [LavaAnalyticsComment("The name of an artifact slot")]
        public string artifact_slot;
        
        /// <summary>
        /// Holds the grouped count, for example 3 when the same artifact was recorded on the same
        /// commander three times within one phase.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { "The amount of something" })]
        public int amount;

        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Adventure.GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;
        
        [LavaAnalyticsInfo(new object[] { "DefeatThyNeighbour", "Ruckus", "TightForThree" })]
        [LavaAnalyticsComment("The map the current game is being played on")]
        public string map;
        
        [LavaAnalyticsInfo(new object[] { "True", "False" })]
        [LavaAnalyticsComment("Is the map a randomly generated one?")]
        public bool is_randomly_generated_map;

        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;

        /// <summary>
        /// Defaults to "unset", so the field is not null even if a producer leaves it out; Equip
        /// always overwrites it.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SongsOfConquest.Common.Gamestate.AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";
        
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
        
        public override string key => "artifact_equipped";
    }
}
