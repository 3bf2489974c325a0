/*
 * Looks up a troop's view, its puppet and its color as an int, all by troop id, with a
 * HasTroopView check and a call that hides stack sizes.
 */
using Fennelia.Selection;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.View
{
	public interface IBattleViewManager
	{
		IBattleTroopView GetTroopView(int id);
		IBattleTroopViewPuppet GetTroopViewPuppet(int id);
		bool HasTroopView(int id);
		void HideStackSizes();
		int GetTroopColor(int id);
	}
}
