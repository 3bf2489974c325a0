/*
 * Payload for "item_collected"; item_id is the enum name of an ArtifactTypes or ResourceType
 * value, so both kinds share one field.
 */
using System;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("Fires when a player picks up an item on the map")]
	public class ItemCollectedEvent: AnalyticsEvent {
		
		public override string key => "item_collected";

		[AnalyticsComment("The name of the item that has been picked up. eg. 'gold', 'wood'")]
		public string item_id;
		
		[AnalyticsComment("The amount of the item that has been picked up. for items like weapons or armor this will always be one")]
		public int item_amount;
	}
}
