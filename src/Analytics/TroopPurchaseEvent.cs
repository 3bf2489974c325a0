/*
 * Payload for "troop_purchased"; troops lists one entry per purchased stack, and parent_type and
 * purchase_mode hold enum names copied from the purchase response.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a player purchases a troop during and adventure-game")]
	public class TroopPurchaseEvent: AnalyticsEvent {


		public override string key => "troop_purchased";
		
		[AnalyticsComment("A list of containers containing information about the troops purchased")]
		public TroopPurchaseEventEntry[] troops;
		
		[AnalyticsInfo(2500)]
		[AnalyticsComment("The total cost (recalculated into gold) spent on this purchase")]
		public AnalyticsCost total_cost;
		
		[AnalyticsInfo(typeof(TroopParentType))]
		[AnalyticsComment("Who received these troops? (Normally a wielder)")]
		public string parent_type;
		
		[AnalyticsInfo(typeof(BuyTroopsCommand.PurchaseMode))]
		[AnalyticsComment("Was there anything special about this purchase? E.g was it free?")]
		public string purchase_mode;

	}
}
