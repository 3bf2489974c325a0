/*
 * Declares a battle-only commander manifest that lists all definitions or fetches one by commander
 * name string.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyCommanderManifest
	{
		IEnumerable<BattleOnlyCommanderDefinition> GetAll();

		BattleOnlyCommanderDefinition GetDefinition(string commanderName);
	}
}
