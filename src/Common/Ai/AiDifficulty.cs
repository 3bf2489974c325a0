/*
 * Difficulty levels Simple through Deadly, with uneven values from 1 to 60.
 */
namespace SongsOfConquest.Common.Ai
{
	public enum AiDifficulty
	{
		Simple = 1,
		Fair = 5,
		Risky = 10,
		Worthy = 20,
		Challenging = 35,
		Overwhelming = 50,
		Deadly = 60
	}
}
