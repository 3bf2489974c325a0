/*
 * Three-level lobby option for forcing quick battles, with values 0 to 2.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum ForceQuickBattleSetting
	{
		NeverForced,
		ForcedAgainstNeutralTeam,
		AlwaysForced
	}
}
