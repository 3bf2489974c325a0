/*
 * Declares a lookup of battle-only commander definitions, listing all of them or fetching one by
 * CommanderReference.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyCommanderLookup
	{
		IEnumerable<BattleOnlyCommanderDefinition> GetAll();

		BattleOnlyCommanderDefinition Get(CommanderReference reference);
	}
}
