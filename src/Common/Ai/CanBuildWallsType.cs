/*
 * Whether the AI may build walls: never, always, or only once a human has built one.
 */
namespace SongsOfConquest.Common.Ai
{
	public enum CanBuildWallsType
	{
		never = 0,
		always = 1,
		notUntilHumanBuiltOne = 2
	}
}
