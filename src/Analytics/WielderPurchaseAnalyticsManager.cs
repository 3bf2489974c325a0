/*
 * Submits one WielderPurchaseEvents per commander purchase, with the bought commander's reference
 * name as wielder_id.
 */
using SongsOfConquest.Common.Adventure;

namespace Analytics {
	
	public class WielderPurchaseAnalyticsManager : IWielderPurchaseEvents {
		
		private readonly IAnalytics _analytics;

		public WielderPurchaseAnalyticsManager(IAnalytics analytics) {
			_analytics = analytics;
		}
		
		public void RegisterPurchase(BuyCommanderCommand.Response response) {
			
			_analytics.SubmitEvent(new WielderPurchaseEvents {
				wielder_id = response.Reference.Name
			});
		}
	}
}
