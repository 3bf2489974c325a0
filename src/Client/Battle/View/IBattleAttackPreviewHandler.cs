/*
 * Shows and hides attack previews against a target troop. Options are a full preview, a simple
 * preview scaled by a damage multiplier that defaults to 1, and notices for reloading, for ranged
 * use next to an enemy, and for invulnerability. GetExtraAttackTroops returns a list of further
 * troops for a given current and target troop pair.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle.View
{
	public interface IBattleAttackPreviewHandler
	{
		void Show(IBattleTroopState targetTroop);
		void ShowSimple(IBattleTroopState targetTroop, float damageMultiplier=1f);
		void Hide();
		void ShowReloading(IBattleTroopState targetTroop);
		void ShowCannotUseRangedWhenNextToEnemy(IBattleTroopState troopAtPosition);
		void ShowInvulnerable(IBattleTroopState troopAtPosition);
		List<IBattleTroopState> GetExtraAttackTroops(IBattleTroopState currentTroop, IBattleTroopState targetTroop);
	}
}
