/*
 * Looks up a team by id; First throws InvalidOperationException when no team has that id.
 */
using System.Linq;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
	public static class TeamProviderExtensions
	{
		public static ITeamState Get(this ITeamProvider provider, int teamId)
		{
			return provider.Teams.First(x => x.Id == teamId);
		}
	}
}
