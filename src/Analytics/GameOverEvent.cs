/*
 * Payload for the "game_end" event, built only by GameSessionAnalyticsManager.GameOver, which
 * sends it at most once after a hosted game start.
 */
using System;
using SongsOfConquest.Common.Map;
namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a adventure-game ends)")]
	public class GameOverEvent: AnalyticsEvent {

		public override string key => "game_end";
	
		[AnalyticsInfo(typeof(GameOverReason))]
		[AnalyticsComment("The reason the game ended")] 
		public string reason;
		
		/// <summary>
		/// Kept as the caller's string, while reason is the name of a GameOverReason value.
		/// </summary>
		[AnalyticsInfo(typeof(AdventureWinCondition))]
		[AnalyticsComment("The win-condition set in this game")] 
		public string condition;
		
		[AnalyticsInfo(428)]
		[AnalyticsComment("The number of seconds it took from this game's start to its conclusion")] 
		public int seconds_passed;
	}
	
}
