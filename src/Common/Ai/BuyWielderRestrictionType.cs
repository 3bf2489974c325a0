/*
 * Limits on the AI buying wielders: none, no more than the human, or one more.
 */
namespace SongsOfConquest.Common.Ai
{
	public enum BuyWielderRestrictionType
	{
		unrestricted							= 0,
		notMoreThanHuman						= 1,
		notMoreThanHumanPlusOne					= 2,
	}
}
