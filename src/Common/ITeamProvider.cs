/*
 * Supplies the team list and a separate neutral team, and issues unique ids.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
	public interface ITeamProvider : IUniqueIdProvider
	{
		List<ITeamState> Teams { get; }
		ITeamState NeutralTeam { get; }
	}
}
