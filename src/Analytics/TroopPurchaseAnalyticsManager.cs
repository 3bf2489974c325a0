/*
 * Submits one TroopPurchaseEvent per troop purchase. Each purchased TroopReference maps to its
 * definition's BaseKey and size, and the response cost is wrapped in AnalyticsCost.
 */
namespace Analytics {
	using System.Linq;
	using SongsOfConquest.Common;
	using SongsOfConquest.Common.Adventure;

	public class TroopPurchaseAnalyticsManager : ITroopPurchaseEvents {

		private readonly IAnalytics _analytics;
		
		private readonly ITroopLookup _troopLookup;

		public TroopPurchaseAnalyticsManager(IAnalytics analytics, ITroopLookup troopLookup) {
			_analytics = analytics;
			_troopLookup = troopLookup;
		}

		public void RegisterPurchase(BuyTroopsCommand.Response response) {

			
			var firstTroopReference = response.TroopsToPurchase[0];
			var firstTroopDef = _troopLookup.GetDefinition(firstTroopReference);

			
			_analytics.SubmitEvent(new TroopPurchaseEvent {
				troops = response.TroopsToPurchase.Select(GetEntry).ToArray(),
				total_cost = new AnalyticsCost(response.Cost),
				parent_type = response.ParentType.ToString(),
				purchase_mode = response.Mode.ToString()
			});
		}

		/// <summary>
		/// Looks the definition up per reference; the amount is the stack size on the reference
		/// itself, so a reference of size 12 gives amount 12.
		/// </summary>
		private TroopPurchaseEventEntry GetEntry(TroopReference reference) {

			return new TroopPurchaseEventEntry {
				name = _troopLookup.GetDefinition(reference).BaseKey,
				amount = reference.Size
			};
		}

	}
}
