/*
 * Lists how many wielders carry over; Top_1 to Top_3 are 2 to 4, and Specific is set apart at 99.
 */
namespace SongsOfConquest.Common.Campaign
{
	public enum CampaignWielderTransferType
	{
		None = 0,
		All = 1,
		Top_1 = 2,
		Top_2 = 3,
		Top_3 = 4,
		Specific = 99
	}
}
