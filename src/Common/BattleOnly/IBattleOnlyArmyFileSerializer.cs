/*
 * Declares asynchronous storage of custom battle-only armies: loading all of them, saving,
 * deleting, renaming and checking existence. Delete, rename and exists return Async<bool>, and
 * Exists takes an optional armyName that defaults to null.
 */
using Fennelia.Utilities;
using System.Collections.Generic;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyArmyFileSerializer
	{
		Async<IEnumerable<BattleOnlyArmyDefinition>> LoadCustomArmies();

		Async SaveArmy(BattleOnlyArmyDefinition armyDefinition);

		Async<bool> DeleteArmy(BattleOnlyArmyDefinition armyDefinition);

		Async<bool> RenameArmy(BattleOnlyArmyDefinition existingArmy, string newName);

		Async<bool> Exists(BattleOnlyArmyDefinition armyDefinition, string armyName = null);
	}
}
