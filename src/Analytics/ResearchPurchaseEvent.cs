/*
 * Payload for "research_purchased", built by ResearchAnalyticsManager with the enum name of the
 * purchased research.
 */
using System;
using SongsOfConquest;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a player purchases a research during and adventure-game")]
	public class ResearchPurchaseEvent: AnalyticsEvent {

		public override string key => "research_purchased";

		[AnalyticsInfo(typeof(ResearchTypes))]
		[AnalyticsComment("The name of the research that was purchased (also normally contains level)")]
		public string research_id;
	}
}
