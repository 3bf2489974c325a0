/*
 * Creates a new CommanderStats and fills it through CopyFrom, so the copy holds only base values.
 */
namespace SongsOfConquest.Common.Gamestate.Commander
{
	public static class CommanderStatsExtensions
	{
		public static ICommanderStats GetCopy(this ICommanderStats stats)
		{
			var copy = new CommanderStats();
			copy.CopyFrom(stats);
			return copy;
		}
	}
}
