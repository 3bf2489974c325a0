/*
 * Four-step multiplier level, with implicit values from Low 0 to VeryHigh 3.
 */
namespace SongsOfConquest.Common.Map
{
	public enum DefaultMultiplier
	{
		Low,
		Normal,
		High,
		VeryHigh
	}
}
