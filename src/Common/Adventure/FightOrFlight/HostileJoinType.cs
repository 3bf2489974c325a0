/*
 * Ways a hostile can join; the values step by ten from Default, zero.
 */
namespace SongsOfConquest.Common.Adventure.FightOrFlight
{
	public enum HostileJoinType : int
	{
		Default         = 0,
		JoinForFree     = 10,
		Necromancy      = 20,
		Reward          = 30,
	}
}
