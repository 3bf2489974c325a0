/*
 * Turns artifact and resource pickups into ItemCollectedEvent submissions, one event per call;
 * artifacts always count as one, while resources carry the amount the caller passes.
 */
using SongsOfConquest;
using SongsOfConquest.Common.Economy;

namespace Analytics {
	
	public class ItemCollectedAnalyticsManager: IItemCollectedEvents {
		
		private readonly IAnalytics _analytics;
		
		public ItemCollectedAnalyticsManager(IAnalytics analytics) {
			_analytics = analytics;
		}

		public void RegisterArtifactPickedUp(ArtifactTypes type) {
			
			_analytics.SubmitEvent(new ItemCollectedEvent {
				item_id = type.ToString(),
				item_amount = 1
			});
		}

		public void RegisterResourcePickedUp(ResourceType resourceType, int amount) {
			
			_analytics.SubmitEvent(new ItemCollectedEvent {
				item_id = resourceType.ToString(),
				item_amount = amount
			});
		}
	}
}
