/*
 * Submits one ResearchPurchaseEvent per purchase, with the ResearchTypes value's enum name as
 * research_id.
 */
using SongsOfConquest;

namespace Analytics {

	public class ResearchAnalyticsManager: IResearchAnalyticsEvents {

		private readonly IAnalytics _analytics;

		public ResearchAnalyticsManager(IAnalytics analytics) {
			_analytics = analytics;
		}

		public void RegisterPurchase(ResearchTypes type) {

			_analytics.SubmitEvent(new ResearchPurchaseEvent {
				research_id = type.ToString()
			});
		}
	}
}
