/*
 * Describes one artifact market change: artifact, map entity, interacting commander and kind of
 * update.
 */
namespace SongsOfConquest.Client.Gamestate.Facade
{
	public class ArtifactMarketUpdatedPayoad
	{
		public int ArtifactId;
		public int MapEntityId;
		public int InteractingCommanderId;
		public MarketUpdateType UpdateType;

		public enum MarketUpdateType
		{
			Sell,
			Buy,
			ItemAdded
		}
	}
}
