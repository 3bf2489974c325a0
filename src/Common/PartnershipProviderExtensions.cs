/*
 * Decides whether two teams are partners by looking up the first team's partnership; a team always
 * counts as partnered with itself.
 */
using System.Linq;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
	public static class PartnershipProviderExtensions
	{
		public static bool IsInPartnership(this IPartnershipProvider provider, int teamId, int otherTeamId)
		{
			if (teamId == otherTeamId)
				return true;

			var partnership = provider.GetPartnershipByTeamId(teamId);

			// A team with no partnership gets null here, which makes the result false for any
			// other team.
			return partnership != null && partnership.TeamsInPartnership.Contains(otherTeamId);
		}
	}
}
