/*
 * Upgrade tiers: Vanilla 0, Upgraded 1, SuperUpgraded 2. NotUpgraded is an alias of Vanilla.
 */
namespace SongsOfConquest.Common
{
	public enum TroopUpgradeType
	{
		Vanilla = 0,

		Upgraded,

		SuperUpgraded,
		NotUpgraded = Vanilla,
	}
}
