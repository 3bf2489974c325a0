/*
 * Payload for "wielder_purchased", holding only the name of the commander bought, as set by
 * WielderPurchaseAnalyticsManager.
 */
using System;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a wielder purchases a research during and adventure-game")]
	public class WielderPurchaseEvents: AnalyticsEvent {

		public override string key => "wielder_purchased";

		[AnalyticsInfo("Cecilia", "Gnaw", "Brother Hillar", "Everthink")]
		[AnalyticsComment("The name of the wielder")]
		public string wielder_id;
	}
}
