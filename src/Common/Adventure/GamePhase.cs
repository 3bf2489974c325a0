/*
 * Phases run Start to VeryLate; Undefined shares None's value of zero.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum GamePhase
	{
		None    = 0,
		Start   = 1,
		Early   = 2,
		Mid     = 3,
		Late    = 4,
		VeryLate = 5,
		Undefined = None,
	}
}
