/*
 * Serializable record of one army's part in a battle, built from nested structs: a wielder, an
 * array of troops, the spells cast, plus gold-valued and damage totals. Each field carries an
 * AnalyticsComment description, and most carry an AnalyticsInfo holding either an enum type or
 * sample values. Enum-backed values such as ai_mode, ai_difficulty and casted_spells are kept as
 * strings, not as enum types.
 */
namespace Analytics
{
	using System;
	using SongsOfConquest.Common.Ai;

	[Serializable]
	public struct BattleAnalyticsArmy
	{
	    [AnalyticsComment("The id of the team that's controlling this army")]
		public int team;

		[AnalyticsInfo("goldmine", "knights")]
        [AnalyticsComment("The name of the encounter as set by the map creator (optional, and mostly used in campaigns)")]
		public string encounter_name;

		[AnalyticsInfo(typeof(AiMode))]
        [AnalyticsComment("The mode of the AI of this team (OFF if human player)")]
		public string ai_mode;

	    [AnalyticsInfo(typeof(AiDifficulty))]
	    [AnalyticsComment("The difficulty of the AI of this team (Only applicable when the ai_mode is not OFF")]
	    public string ai_difficulty;

	    [AnalyticsComment("True if this army is being played on the computer sending the event")]
	    public bool is_local;
	    
	    /// <summary>
	    /// A struct field, so copying an army record copies its wielder data along with it.
	    /// </summary>
	    [AnalyticsComment("A container for the wielder of this army")]
		public BattleAnalyticsWielder wielder;
        
        /// <summary>
        /// Array fields default to null in a new struct, so readers must allow for null as well as
        /// empty.
        /// </summary>
        [AnalyticsComment("A list of containers for all of the troops of this army")]
		public BattleAnalyticsTroop[] troops;

		[AnalyticsInfo(typeof(SongsOfConquest.SpellTypes))]
        [AnalyticsComment("A list of spells that's been casted by this army during the battle")]
		public string[] casted_spells;

        [AnalyticsComment("The value cost (recalculated into gold) of this army before the battle started")]
		public int initial_gold_value;

        [AnalyticsComment("The value loss (recalculated into gold) of this army at the end of the battle")]
		public int gold_value_loss;

		[AnalyticsInfo(76)]
        [AnalyticsComment("How much of the army was lost during battle (0-100)")]
		public int percentage_loss;

		[AnalyticsInfo(482)]
        [AnalyticsComment("The total amount of damage taken by all troops of this army during the battle")]
		public int total_damage_taken;

		[AnalyticsInfo(678)]
        [AnalyticsComment("The total amount of damage inflicted b all troops of this army during the battle")]
        public int total_damage_inflicted;
	}
}
