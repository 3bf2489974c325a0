/*
 * Lists how a campaign carries artifacts between maps; OwnedByWielders is 0 and so is the default
 * value.
 */
namespace SongsOfConquest.Common.Campaign
{
	public enum CampaignArtifactTransferType
	{
		OwnedByWielders = 0,
		None = 1,
		Everything = 2
	}
}
