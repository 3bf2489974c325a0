/*
 * Roles an AI commander can hold; None, at zero, means no role.
 */
namespace SongsOfConquest.Common.Ai
{
	public enum AiRole
	{
		None = 0,
		MainCommander = 1,
		Mule = 2,
		Warrior = 3,
	}
}
