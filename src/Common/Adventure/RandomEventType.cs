/*
 * Tags a random event as Neutral, Good or Bad, numbered 0 to 2.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum RandomEventType
	{
		Neutral = 0,
		Good = 1,
		Bad = 2,
	}
}
