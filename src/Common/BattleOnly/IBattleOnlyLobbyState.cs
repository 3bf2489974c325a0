/*
 * Declares battle-only lobby state: a mutable list of team states, the chosen map, and a generator
 * of unique integer ids.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyLobbyState
	{
		List<IBattleOnlyLobbyTeamState> Teams { get; }

		BattleOnlyMapSelection MapSelection { get; set; }

		int GenerateUniqueId();
	}
}
