/*
 * Only two values exist: OneAtATime is Strict (0), and the two other names alias
 * AdaptiveSimultaneous (1). Enum.ToString may print any of the aliased names.
 */
namespace SongsOfConquest.Common
{
	public enum TurnStyle
	{
		Strict,
		AdaptiveSimultaneous,
		SimultaneousRound = AdaptiveSimultaneous,
		OneAtATime = Strict,
		AllAtOnce = AdaptiveSimultaneous,
	}
}
