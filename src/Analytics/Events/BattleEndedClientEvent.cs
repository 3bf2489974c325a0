/*
 * Declares the payload of the battle-end analytics event, reported from the point of view of one
 * human side. Its fields fall into groups: where and how the battle was fought (maps, encounter,
 * siege, mode, and the quick, replay and PvP flags); the threat estimate versus the actual
 * outcome; the army's gold value before the battle and the value it lost; up to ten spells in cast
 * order; and per-troop extremes and totals for the reporting side. String fields hold enum or
 * troop names. Numeric and boolean fields stay 0 or false when nothing assigns them.
 */
using Fennelia.Analytics;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    [System.Serializable]
    [LavaAnalyticsComment("This event is fired for each human participant whenever a battle ends. It doesn't matter if that battle was started in an adventure game or through the battlegrounds.")]
    public class BattleEndedClientEvent : LavaAnalyticsEvent
    {
        [LavaAnalyticsInfo(new object[] { "Fields", "Water", "Forest" })]
        [LavaAnalyticsComment("The battle-map played on")]
        public string battle_map;

        [LavaAnalyticsInfo(new object[] { "TightForThree" })]
        [LavaAnalyticsComment("The adventure-map played on")]
        public string adventure_map;
        
        [LavaAnalyticsInfo(new object[] { "goldmine", "knights" })]
        [LavaAnalyticsComment("The name of the encounter as set by the map creator (optional, and mostly used in campaigns)")]
        public string encounter_name;

        /// <summary>
        /// Holds the outcome for the sending side only, so one PvP battle can produce one event per
        /// human participant, each with its own outcome.
        /// </summary>
        [LavaAnalyticsInfo(typeof(BattleOutcome))]
        [LavaAnalyticsComment("The outcome for the player that sent the event")]
        public string outcome;

        [LavaAnalyticsComment("Is this battle a siege against either a town or settlement?")]
        public bool was_siege_battle;

        /// <summary>
        /// Stored as an int, so any fraction of a second is lost before sending.
        /// </summary>
        [LavaAnalyticsComment("The number of seconds passed from the start of the battle to its conclusion")]
        public int battle_length_in_seconds;

        /// <summary>
        /// Holds a BattleMode name.
        /// </summary>
        [LavaAnalyticsInfo(typeof(BattleMode))]
        [LavaAnalyticsComment("The mode of battle, really only applicable for battlegrounds")]
        public string battle_mode;

        [LavaAnalyticsInfo(typeof(GameType))]
        [LavaAnalyticsComment("The type of this game")]
        public string game_type;
        
        /// <summary>
        /// threat_level is the label shown to the player, while threat_value is the number the
        /// system calculated. Reading both next to outcome and threat_should_result_in_victory
        /// shows whether the estimate matched the result.
        /// </summary>
        [LavaAnalyticsInfo(typeof(ThreatLevel))]
        [LavaAnalyticsComment("The threat level as presented to the player")]
        public string threat_level;

        [LavaAnalyticsComment("The threat value calculated by the system")]
        public int threat_value;

        [LavaAnalyticsComment("Should this threat level result in a victory?")]
        public bool threat_should_result_in_victory;

        /// <summary>
        /// Defaults to "unset", so an event whose producer never sets the mode still carries a
        /// non-null marker.
        /// </summary>
        [LavaAnalyticsInfo(typeof(AdventureGameMode))]
        [LavaAnalyticsComment("The game-mode of this game")]
        public string game_mode = "unset";

        /// <summary>
        /// The quick, replay and PvP flags are independent booleans that default to false.
        /// </summary>
        [LavaAnalyticsComment("True if quick battle was use, false if manual battle")]
        public bool was_quick_battle;
        
        [LavaAnalyticsComment("True if this was a manual replay battle")]
        public bool was_replay_battle;

        [LavaAnalyticsComment("True if battle was against two human players")]
        public bool was_pvp_battle;
        
        /// <summary>
        /// Holds a ClientExperience name, the same tag the other events carry.
        /// </summary>
        [LavaAnalyticsInfo(typeof(ClientExperience))]
        [LavaAnalyticsComment("The general experience of the client")]
        public string client_experience;
        
        /// <summary>
        /// Both gold fields are whole-number amounts in gold: the army's worth before the fight and
        /// how much of that worth was lost.
        /// </summary>
        [LavaAnalyticsComment("The value cost (recalculated into gold) of this army before the battle started")]
        public int initial_gold_value;

        [LavaAnalyticsComment("The value loss (recalculated into gold) of this army at the end of the battle")]
        public int gold_value_loss;

        /// <summary>
        /// An int on a 0-100 scale, so 76 means roughly three quarters of the army was lost, not
        /// 0.76.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { 76 })]
        [LavaAnalyticsComment("How much of the army was lost during battle (0-100)")]
        public int percentage_loss;

        /// <summary>
        /// A separate integer count, not limited to the ten spell slots below, so it can be larger
        /// than the number of filled slots.
        /// </summary>
        [LavaAnalyticsInfo(new object[] { 6 })]
        [LavaAnalyticsComment("The amount of spell casted by the player")]
        public int spell_count;

        /// <summary>
        /// This faction field and the opponent field below both hold FactionTypes names, one for
        /// each side of the battle.
        /// </summary>
        [LavaAnalyticsInfo(typeof(FactionTypes))]
        [LavaAnalyticsComment("The faction of this player")]
        public string faction;
        
        [LavaAnalyticsInfo(typeof(FactionTypes))]
        [LavaAnalyticsComment("The faction of the opponent player")]
        public string opponent_faction;

        /// <summary>
        /// Holds a GamePhase name.
        /// </summary>
        [LavaAnalyticsInfo(typeof(GamePhase))]
        [LavaAnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
        public string ai_system_game_phase;
        
        /// <summary>
        /// Spells go into ten fixed fields, one per cast position, rather than a collection. Any
        /// slot that is not assigned stays null, and spells past the tenth have no slot.
        /// </summary>
        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The first spell casted by the clients team)")]
        public string first_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The second spell casted by the clients team)")]
        public string second_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The third spell casted by the clients team)")]
        public string third_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The fourth spell casted by the clients team)")]
        public string fourth_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The fifth spell casted by the clients team)")]
        public string fifth_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The sixth spell casted by the clients team)")]
        public string sixth_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The seventh spell casted by the clients team)")]
        public string seventh_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The eighth spell casted by the clients team)")]
        public string eighth_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The ninth spell casted by the clients team)")]
        public string ninth_spell_casted;

        [LavaAnalyticsInfo(typeof(SpellTypes))]
        [LavaAnalyticsComment("The tenth spell casted by the clients team)")]
        public string tenth_spell_casted;
        
        // number of kills for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that had the most kills" })]
        public string troop_with_most_kills;
        
        // amount of damage dealt for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that dealt the most damage to the opponent" })]
        public string troop_that_dealt_most_damage;
        
        // number of troop deaths for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that died the most" })]
        public string troop_that_died_most;
        
        // amount of damage taken for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that took the most damage" })]
        public string troop_that_took_most_damage;
        
        // number of moves for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that moved the most" })]
        public string troops_with_most_moves;
        
        // number of ability uses for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that used the most abilities" })]
        public string troops_that_used_most_abilities;
        
        // amount of damage dealt for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that dealt the least damage to the opponent" })]
        public string troop_that_dealt_least_damage;
        
        // amount of damage taken for all troops on client team
        [LavaAnalyticsInfo(new object[] { "The name of the troop that took the least damage" })]
        public string troop_that_took_least_damage;

        // total number of kills for all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total number of kills for all friendly troops" })]
        public int total_troop_kills;
        
        // total amount of damage dealt by all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total amount of damage dealt by all friendly troops" })]
        public int total_troop_damage_dealt;
        
        // total number of deaths for all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total number of deaths for all friendly troops" })]
        public int total_troop_deaths;
        
        // total amount of damage taken by all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total amount of damage taken by all friendly troops" })]
        public int total_troop_damage_taken;
        
        // total number of moves made by all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total number of moves made by all friendly troops" })]
        public int total_troop_moves;
        
        // total number of abilities used by all friendly troops
        [LavaAnalyticsInfo(new object[] { "The total number of abilities used by all friendly troops" })]
        public int total_troop_ability_uses;
        
        /// <summary>
        /// The name under which every field above is sent.
        /// </summary>
        public override string key => "battle_ended_client";
    }
}
