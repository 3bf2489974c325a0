/*
 * Defines the payload sent under the key "game_disconnected" by
 * GameSessionAnalyticsManager.Disconnected. JsonUtility serializes public fields, so each field
 * name becomes a JSON key and the key property is not in the payload.
 */
using System;
namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a game is disconnected.")]
	public class GameDisconnectedEvent: AnalyticsEvent {
		
		public override string key => "game_disconnected";
		
		/// <summary>
		/// Copied straight from the reason string passed to Disconnected, with no check against the
		/// listed values.
		/// </summary>
		[AnalyticsInfo("ExceptionOnConnect", "ServerAddressInvalid", "ServerTimeout", "ClientTimeout", "DisconnectByServerReasonUnknown", "MaxCcuReached", "DisconnectByOperationLimit")]
		[AnalyticsComment("Why did the game disconnect?")]
		public string reason;

		[AnalyticsComment("An array of the most recent network errors")]
		public string[] recentErrors;

		[AnalyticsComment("An array of the most recent network activity")]
		public string[] recentActivity;
	}
}
