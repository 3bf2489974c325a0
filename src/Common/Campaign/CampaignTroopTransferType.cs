/*
 * Lists how a campaign carries troops between maps; None is 0 and so is the default value.
 */
namespace SongsOfConquest.Common.Campaign
{
	public enum CampaignTroopTransferType
	{
		None = 0,
		OwnedByWielders = 1
	}
}
