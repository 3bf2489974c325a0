/*
 * Lobby growth speed for hostiles; an int cast yields the explicit values, from None 0 to
 * Bountiful 30.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum HostileGrowthSpeed
	{
		None = 0,
		Slow = 5,
		Normal = 10,
		Fast = 20,
		Bountiful = 30,
	}
}
