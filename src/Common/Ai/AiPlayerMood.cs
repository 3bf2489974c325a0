/*
 * Player-level AI stance: Offensive (0) or Defensive (1).
 */
namespace SongsOfConquest.Common.Ai
{
	public enum AiPlayerMood
	{
		Offensive = 0,
		Defensive = 1,
	}
}
