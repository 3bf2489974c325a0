/*
 * Drives a troop view through actions that each return an Async handle: moving along a path, being
 * pushed between tiles, taking or reacting to damage, attacking, and using abilities. It also
 * reports the current and previous view states and offers calls to mark the view as idle or revert
 * it to idle. Reverting can be told to force an ongoing ability to abort.
 */
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
	public interface IBattleTroopViewPuppet
	{
		BattleTroopViewStateType PreviousState { get; }
		BattleTroopViewStateType CurrentState { get; }
		void RevertToIdle(bool forceAbortAbility = false);
		/// <summary>
		/// CompleteWaiter takes the view state type whose waiter it completes.
		/// </summary>
		void CompleteWaiter(BattleTroopViewStateType stateType);
		void SetAsIdle();
		Async PerformMove(List<Vector2Int> path);
		Async TakeDamage(DamageResult damageResult);
		Async PerformBeingPushed(Vector2Int from, Vector2Int to);
		Async ReactToLastReceivedDamage();
		Async PerformAttack(bool didAttackMapEntity, DamageResult result);
		/// <summary>
		/// targetingPosition and movementPath both default to null, so callers may leave out either
		/// one.
		/// </summary>
		Async PerformAbility(SongsOfConquest.TroopAbilityType type, Vector2Int? targetingPosition=null, Vector2Int[] movementPath = null);
	}
}
