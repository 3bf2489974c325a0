/*
 * Payload for "social_login", filled by SocialAnalyticsManager from the social manager's platform
 * name and current beta name, at most once per manager instance.
 */
using System;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired the social system is successfully logged in.")]
	public class SocialEvent: AnalyticsEvent {

		public override string key => "social_login";

		[AnalyticsInfo("Steam", "GOG", "EGS")]
		[AnalyticsComment("The name of the social platform")]
		public string platform_name;
		
		[AnalyticsInfo("Public Test Realm")]
		[AnalyticsComment("The name of the beta channel (if any) that the game is currently running on")]
		public string beta_name;
	}
}
