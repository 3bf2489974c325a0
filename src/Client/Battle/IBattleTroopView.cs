/*
 * Declares a battle troop's on-field view: its troop state, its audio and visual definitions, its
 * hex and world positions and transforms, its facing, animation and sound playback, and collider
 * toggling. Paired setters and getters store what the latest action left behind, such as the
 * movement path, the last attacker, the last damage result and the view state. Settable callbacks
 * cover view state changes, animation completion and triggers, added and removed restrictions, and
 * new rounds.
 */
using DG.Tweening;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Effects;
using Fennelia.Pathfinding;
using Fennelia.Selection;
using Fennelia.Sound;
using Fennelia.Utilities;
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
	public interface IBattleTroopView : IOutlineable, ISpecialEffectTarget
	{
		SongsOfConquest.Client.Battle.View.IBattleViewManager ViewManager { get; }
		BattleTroopViewStateType LatestViewState { get; }
		/// <summary>
		/// The callback carries two view states, just as SetLatestViewState takes both a latest and
		/// a previous one.
		/// </summary>
		Action<BattleTroopViewStateType, BattleTroopViewStateType> OnViewStateChanged { get; set; }
		Action OnNewTroopSet { get; set; }
		Action OnAnimationComplete { get; set; }
		Action OnAnimationTrigger { get; set; }
		Action OnRestrictionAdded { get; set; }
		Action OnRestrictionRemoved { get; set; }
		Action OnNewRound { get; set; }
		bool IsEnabled { get; }
		bool IsAiControlled { get; }
		IBattleTroopState TroopState { get; }
		SongsOfConquest.Client.Audio.IAudioUnitDefinition AudioDefinition { get; }
		IVisualUnitDefinition VisualDefinition { get; }
		bool HasAnimation(string animationName);
		Vector2Int HexPosition { get; }
		ITransform WorldTransform { get; }
		Vector3 WorldPosition { get; }
		/// <summary>
		/// Team whose colours effects played on this troop take; set before applying an effect.
		/// </summary>
		int EffectTeamId { get; set; }
		ITransform ContainerTransform { get; }
		/// <summary>
		/// Unlike the commander view's PathNode array, the troop path here is a plain list of hex
		/// tiles.
		/// </summary>
		List<Vector2Int> LastMovementPath { get; }
		int LastAttackerTroopId { get; }
		bool LastDamageResultIsForMapEntity { get; }
		/// <summary>
		/// SetLastDamageResult sets both this value and LastDamageResultIsForMapEntity in one call.
		/// </summary>
		DamageResult LastDamageResult { get; }
		/// <summary>
		/// This follows the try pattern: it returns a bool and passes the restriction back through
		/// an out parameter.
		/// </summary>
		bool GetRestrictionWithAnimation(out BattleTroopRestriction restrictionWithAnimation);
		bool IsLookingRight { get; }

		void SetWorldPosition(Vector3 worldPosition, Vector3 lookDirection);
		void SetHexPosition(Vector2Int hexPosition);
		void PlayAnimation(string animationName);
		/// <summary>
		/// The params array may be empty. A call with only a name binds to the single-argument
		/// overload, because C# prefers the non-expanded candidate.
		/// </summary>
		void PlayAnimation(string animationName, params string[] triggerSounds);
		IEventController PlaySoundEvent(string key);
		void SetSoundSwitch(string groupKey, string switchValue);
		void ResetLookDirection();
		void FaceTroop(int troopId);
		void FaceMapEntity(int mapEntityId);
		void SetLastMovementPath(List<Vector2Int> path);
		void SetLastAttackerTroopId(int lastAttackerTroopId);
		void SetLastDamageResult(bool damageIsForMapEntity, DamageResult damageResult);
		void SetLatestViewState(BattleTroopViewStateType latestViewState, BattleTroopViewStateType previousViewState);
		ISpriteAnimator Animator { get; }
		void UpdateOffset();
		/// <summary>
		/// TroopMoveType is nested in BattleTroopView, so this interface depends on that class.
		/// </summary>
		void SetMoveType(BattleTroopView.TroopMoveType moveType);
		BattleTroopView.TroopMoveType GetMoveType();
		void EnableCollider();
		void DisableCollider();
	}
}
