/*
 * Hostile initial size choice with explicit values 50 to 300, where Normal is 100. Because no
 * member is 0, default(HostileInitialSize) matches no name.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum HostileInitialSize
	{
		MuchSmaller = 50,
		Smaller = 75,
		Normal = 100,
		Bigger = 150,
		MuchBigger = 200,
		MuchMuchBigger = 300,
	}
}
