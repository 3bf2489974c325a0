/*
 * Plays an ability on a battle troop view, configured through its public fields: an animation base
 * name, optional enter, trigger, exit and footstep effects, an optional target hex and an optional
 * movement path. Entering plays the enter effect and the "Enter" variant of the animation if one
 * exists. That variant's completion, or its absence, starts the main animation, which may also
 * move the troop along a spline through the path. When the configured trigger effect completes,
 * the UsingAbility waiter completes. If the troop dies during the state, the exit effect and
 * "Exit" animation play.
 */
namespace SongsOfConquest.Client.Battle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.Cartography;
    using Fennelia.Utilities;
    using SongsOfConquest.Client.View;
    using SongsOfConquest.Client.View.Animation;
    using SongsOfConquest.Client.View.Effects;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Battle;
    using Unity.Mathematics;
    using UnityEngine;
    using VectorExtensions = global::VectorExtensions;

    public class UseAbilityBattleTroopViewState : AbstractBattleTroopViewState
    {
        private const float MovementSpeed = 5.5f;

        /// <summary>
        /// Base name; the Enter and Exit variants are found by appending those words, e.g. Leap
        /// gives LeapEnter and LeapExit.
        /// </summary>
        public String AnimationName = String.Empty;
        public BattleSpecialEffectType OnEnterEffect = BattleSpecialEffectType.None;
        public BattleSpecialEffectType OnAttackTriggerEffect = BattleSpecialEffectType.None;
        public BattleSpecialEffectType OnExitEffect = BattleSpecialEffectType.None;
        public BattleSpecialEffectType OnFootstepEffect = BattleSpecialEffectType.None;
        /// <summary>
        /// Target hex for the trigger effect; when null the effect targets only the troop itself.
        /// </summary>
        public Vector2Int? Position = null;
        /// <summary>
        /// Only a path of two or more points moves the troop, and its last point becomes the
        /// troop's hex.
        /// </summary>
        public Vector2Int[] MovementPath;

        public override BattleTroopViewStateType StateToHandle => BattleTroopViewStateType.UsingAbility;

        private IBattleTroopView _view;
        private IBattleTroopViewPuppet _puppet;
        private IClientBattleFacade _battleFacade;
        private ICartographyConverter _cartographyConverter;
        private ISpecialEffectsManager _specialEffectsManager;
        private IGroundSpecialEffectMappings _groundMappings;
        private ITime _time;
        private bool _hasStartedExit;
        private Boolean _exitAnimationFinished;
        private bool _doMove;
        private CatmullRomSpline3D _moveSpline;
        private float _splineProgression;

        public UseAbilityBattleTroopViewState(
            IClientBattleFacade battleFacade,
            IBattleTroopView view, 
            IBattleTroopViewPuppet puppet,
            ICartographyConverter cartographyConverter,
            ISpecialEffectsManager specialEffectsManager,
            IGroundSpecialEffectMappings groundMappings,
            ITime time)
        {
            _battleFacade = battleFacade;
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _puppet = puppet;
            _cartographyConverter = cartographyConverter;
            _specialEffectsManager = specialEffectsManager;
            _groundMappings = groundMappings;
            _time = time;
        }

        public override void HandleEnter()
        {
            _doMove = false;
            _hasStartedExit = false;
            _moveSpline = default(CatmullRomSpline3D);
            _splineProgression = 0f;

            _view.Animator.OnAnimationCompleted += HandleOnAnimationCompleted;
            _view.Animator.OnEventTrigger += HandleAnimatorEvent;
            // With no exit animation there is nothing to wait for, so the exit counts as finished
            // from the start.
            _exitAnimationFinished = !_view.HasAnimation(AnimationName + @"Exit");

            _view.ResetLookDirection();

            if (OnEnterEffect != BattleSpecialEffectType.None)
            {
                _specialEffectsManager.Apply((UInt16)OnEnterEffect, _view, _view.IsLookingRight);
            }

            if (_view.HasAnimation(AnimationName + @"Enter"))
            {
                _view.PlayAnimation(AnimationName + @"Enter");
            }
            else
            {
                PlayMainAnimation();
            }
        }

        public override void HandleUpdate()
        {
            if (_doMove)
            {
                // Uses the same normalized progress as a move, at a fixed 5.5 units per second; an
                // 11-unit spline takes about 2 seconds.
                _splineProgression += _time.DeltaTime * MovementSpeed / _moveSpline.length;
                float3 pt = _moveSpline.Evaluate(_splineProgression);

                // Movement keeps the troop's current horizontal facing instead of following the
                // spline.
                var direction = _view.IsLookingRight ? Vector3.right : Vector3.left;
                _view.SetWorldPosition(pt, direction);

                if (_splineProgression > 1f)
                {
                    _doMove = false;
                    var resultingPoint = MovementPath.Last();
                    _view.SetHexPosition(resultingPoint);
                    _puppet.RevertToIdle(true);
                }
            } else if (!_hasStartedExit && !_view.TroopState.GetIsAlive()) 
            {
                HandlePreExit();
            }
        }

        private void PlayMainAnimation()
        {
            if (_view.HasAnimation(AnimationName))
            {
                // A null path or a single point means the ability plays in place.
                _doMove = MovementPath != null && MovementPath.Length > 1;
                if (_doMove)
                {
                    var points = MovementPath.Select(point =>
                        _cartographyConverter.PointToWorld(point.ToInt2(), -1)
                    ).ToList();
                    _moveSpline = new CatmullRomSpline3D(points, 4f);
                }

                _view.PlayAnimation(AnimationName);
                // Both handlers are needed only when there is a trigger effect to play and wait
                // for.
                if (OnAttackTriggerEffect != BattleSpecialEffectType.None)
                {
                    _specialEffectsManager.OnSpecialEffectComplete += HandleSpecialEffectComplete;
                    _view.OnAnimationTrigger += HandleOnAnimationTrigger;
                }
            }
            else
            {
                // Without the main animation nothing further plays, so the troop returns straight
                // to idle.
                _puppet.RevertToIdle(true);
            }
        }

        private void HandleOnAnimationCompleted(String animationName)
        {
            // Matching is by suffix, so any completed animation ending in Enter starts the main
            // animation and any ending in Exit marks the exit as done.
            if (animationName.EndsWith(@"Enter"))
            {
                PlayMainAnimation();
            } else if (animationName.EndsWith(@"Exit"))
            {
                _exitAnimationFinished = true;
            }
        }

        public override void HandlePreExit()
        {
            _hasStartedExit = true;
            if (OnExitEffect != BattleSpecialEffectType.None)
            {
                _specialEffectsManager.Apply((UInt16)OnExitEffect, _view, _view.IsLookingRight);
            }

            if (_view.HasAnimation(AnimationName + @"Exit"))
            {
                _view.PlayAnimation(AnimationName + @"Exit");
            }
        }

        public override void HandleExit()
        {
            // Completes the waiter on every exit, whether or not the trigger effect finished.
            // Removing handlers that were never added has no effect.
            _puppet.CompleteWaiter(BattleTroopViewStateType.UsingAbility);
            _view.Animator.OnAnimationCompleted -= HandleOnAnimationCompleted;
            _view.Animator.OnEventTrigger -= HandleAnimatorEvent;
            _view.OnAnimationTrigger -= HandleOnAnimationTrigger;
            _specialEffectsManager.OnSpecialEffectComplete -= HandleSpecialEffectComplete;
        }

        private void HandleAnimatorEvent(String eventName)
        {
            if (eventName == @"footstep")
            {
                // A configured footstep effect replaces the ground-based one.
                if (OnFootstepEffect != BattleSpecialEffectType.None)
                {
                    _specialEffectsManager.Apply((UInt16)OnFootstepEffect, _view, _view.IsLookingRight);
                    return;
                }

                // Otherwise the effect is looked up through the ground mappings from the ground
                // under the sprite.
                Vector2Int point = _cartographyConverter.WorldToPoint(_view.Animator.DefaultSpriteTransform.position).ToVector2Int();
                string groundKey = _battleFacade.Level.GetGroundSpecialEffectKey(point);

                _specialEffectsManager.Apply((UInt16)_groundMappings.GetBattleEffect(groundKey), _view, _view.IsLookingRight);
            }
        }

        private void HandleOnAnimationTrigger()
        {
            if (Position.HasValue)
            {
                // The effect gets two targets: the troop and the world position of the configured
                // hex.
                var position = new WorldPositionSpecialEffectTarget(_cartographyConverter.PointToWorld(new float2(Position.Value.x, Position.Value.y)));
                _specialEffectsManager.Apply((UInt16)OnAttackTriggerEffect,
                    new List<ISpecialEffectTarget> { _view, position },
                    _view.IsLookingRight);
                return;
            }

            _specialEffectsManager.Apply((UInt16)OnAttackTriggerEffect, _view, _view.IsLookingRight);
        }

        private void HandleSpecialEffectComplete(UInt16 effectId)
        {
            // The match is by effect id alone.
            if (effectId == (UInt16)OnAttackTriggerEffect)
            {
                _puppet.CompleteWaiter(BattleTroopViewStateType.UsingAbility);
            }
        }

        /// <summary>
        /// Both conditions must hold: movement is over, and the exit animation is done or absent.
        /// </summary>
        public override Boolean IsFinished => !_doMove && _exitAnimationFinished;
    }
}
