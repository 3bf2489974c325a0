/*
 * Holds the session fields that GameSessionAnalyticsManager keeps current and pushes through
 * IAnalytics.SetState under "game_session". Fields backed by enums store the enum's name string.
 * JsonUtility serializes public fields, so each field name is its JSON key.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
namespace Analytics {
	[Serializable]
	[AnalyticsComment("This state contains information about the current game session (mostly used for adventure-games)")]
	public class GameSessionAnalyticsState: AnalyticsState {

		public override string key => "game_session";
		
		[AnalyticsInfo(typeof(AdventureGameMode))]
		[AnalyticsComment("The game-mode of this game")]
		public string mode = "unset";

		
		[AnalyticsInfo("C63DLVXA3AZE")]
		[AnalyticsComment("The unique identifier of this game")]
		public string save_game_id;

		[AnalyticsInfo(1786)]
		[AnalyticsComment("The average ELO-rating of all human players in this game")]
		public int elo_rating;

		[AnalyticsInfo(typeof(FactionTypes))]
		[AnalyticsComment("The faction of the human player in control of this computer")]
		public string faction;

		[AnalyticsInfo("DefeatThyNeighbour", "Ruckus", "TightForThree")]
		[AnalyticsComment("The map the current game is being played on")]
		public string map;

		[AnalyticsInfo(2)]
		[AnalyticsComment("The number of teams currently controlled by human players")]
		public int human_team_count;
		
		[AnalyticsInfo(1)]
		[AnalyticsComment("The number of teams currently controlled by the AI")]
		public int ai_team_count;
		
		[AnalyticsInfo(2)]
		[AnalyticsComment("This is the id of the team that's currently in control on this computer. Usually this never changes unless you play hotseat.")]
		public int team;
		
		
		[AnalyticsInfo(typeof(NetworkRegion))]
		[AnalyticsComment("Which region is this game hosted in?")]
		public string region;

		[AnalyticsInfo(7)]
		[AnalyticsComment("What round are we currently in? The round increases when every player are finished with their turn.")]
		public int round;

		[AnalyticsInfo(typeof(SongsOfConquest.Common.TurnStyle))]
		[AnalyticsComment("Which type of turn style is currently being employed by this game?")]
		public string turn_style;

		/// <summary>
		/// Refreshed from the map settings on every NewTurn; battlegrounds starts never set it.
		/// </summary>
		[AnalyticsComment("If true, human players will take turn in taking control the neutral armies when they're attacked by other players")]
		public bool humans_fight_for_hostiles;
		
		
		/// <summary>
		/// Set to None at each start, then replaced by the local team's phase on NewTurn when a
		/// local team is in control.
		/// </summary>
		[AnalyticsInfo(typeof(AiGamePhase))]
		[AnalyticsComment("The phase of the game as indicated by the AI system (based on player's total income)")]
		public string ai_system_game_phase;
	}
}
