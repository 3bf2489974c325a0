/*
 * Troop definitions by reference, asynchronous prefab and UI sprite creation under a parent
 * Transform, and a cost comparison.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Common
{
	public interface ITroopLookup
	{
		IUnitDefinition GetDefinition(TroopReference reference);
		Async<GameObject> InstantiatePrefab(TroopReference reference, Transform parent);
		Async<GameObject> InstantiateHostilePrefab(TroopReference reference, Transform parent);
		/// <summary>
		/// usePointOfInterestPivot defaults to false and the material type to Default.
		/// </summary>
		Async<UISpriteAnimator> InstantiateUISprite(TroopReference reference, Transform parent, bool usePointOfInterestPivot = false, TroopReplacementMaterialType type = TroopReplacementMaterialType.Default);
		/// <summary>
		/// Its (ITroopState, ITroopState) to int shape matches Comparison&lt;ITroopState&gt;, so it
		/// can be passed straight to List.Sort.
		/// </summary>
		int CompareByCost(ITroopState troop1, ITroopState troop2);
	}
}
