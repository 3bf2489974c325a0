/*
 * Serializable description of one team in a game session: id, faction, AI mode and difficulty as
 * enum-typed strings, whether it is local, and its starting wielder. The AI fields match those in
 * the battle army record.
 */
namespace Analytics
{
    using System;
    using SongsOfConquest;
    using SongsOfConquest.Common.Ai;

    [Serializable]
    public struct GameSessionTeamEntry
    {
	    [AnalyticsComment("The identifier of this team (usually 0-8)")]
	    public int id;

	    [AnalyticsInfo(typeof(FactionTypes))]
	    [AnalyticsComment("The faction of this team")]
		public string faction;
		
		[AnalyticsInfo(typeof(AiMode))]
        [AnalyticsComment("The mode of the AI of this team (OFF if human player)")]
        public string ai_mode;

        [AnalyticsInfo(typeof(AiDifficulty))]
        [AnalyticsComment("The difficulty of the AI of this team (Only applicable when the ai_mode is not OFF")]
        public string ai_difficulty;

        [AnalyticsComment("True if this team is being played on the computer sending the events")]
		public bool is_local;

		[AnalyticsInfo("Cecilia", "Gnaw", "Brother Hillar", "Everthink")]
		[AnalyticsComment("The name of the wielder this team started with")]
		public string starting_wielder_id;
    }
}
