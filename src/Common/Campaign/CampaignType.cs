/*
 * Lists campaign kinds; Regular is an alias of Internal, so both compare equal with value 0.
 */
namespace SongsOfConquest.Common.Campaign
{
	public enum CampaignType
	{
		Internal = 0,
		Custom = 1,
		Regular = Internal,
	}
}
