/*
 * Lists campaign difficulty levels with explicit values 10, 20 and 30, so 0 matches no named
 * level.
 */
namespace SongsOfConquest.Common.Campaign
{
	public enum CampaignDifficulty
	{
		Easy = 10,
		Medium = 20,
		Hard = 30
	}
}
