/*
 * Plays a troop view's ranged attack. On entering it faces the target, plays the begin effect,
 * starts the "RangedAttack" animation and sound, and returns the puppet to idle at once. The
 * impact on the opponent is handled a single time, triggered either by a special-effect damage
 * event or by a 1.3 second fallback delay, whichever comes first. The impact plays the opponent
 * hit effect and completes the RangedAttack waiter. The animation's trigger plays the self effect
 * on both shooter and target, and IsFinished follows the animation's completion.
 */
namespace SongsOfConquest.Client.Battle
{
    using System;
    using System.Collections.Generic;
    using Fennelia.Utilities;
    using SongsOfConquest.Client.Entities;
    using SongsOfConquest.Client.View.Effects;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Client.Settings;

    public class RangedAttackBattleTroopViewState : AbstractBattleTroopViewState
    {
        private const string _animationName = @"RangedAttack";

        private IBattleTroopView _view;
        private IBattleTroopViewPuppet _puppet;
        private ISpecialEffectsManager _effectsManager;
        private IAsyncTaskProcessor _taskProcessor;
        private ITime _time;
        private IMapEntityViewManager _mapEntityViewManager;
        private IClientSettings _clientSettings;
        private readonly IFrameRateManager _frameRateManager;

        /// <summary>
        /// Guards HandleImpact so the hit effect and waiter completion happen at most once per
        /// entry, since both the damage event and the delay can call it.
        /// </summary>
        private bool _hasHandledImpact;
        private bool _animationFinished;
        private Async _impactDelayAsync;

        public override BattleTroopViewStateType StateToHandle => BattleTroopViewStateType.RangedAttack;

        public RangedAttackBattleTroopViewState(
            IBattleTroopView view,
            IBattleTroopViewPuppet puppet,
            ISpecialEffectsManager effectsManager,
            IAsyncTaskProcessor taskProcessor,
            ITime time,
            IMapEntityViewManager mapEntityViewManager,
            IClientSettings clientSettings,
            IFrameRateManager frameRateManager)
        {
            _effectsManager = effectsManager;
            _taskProcessor = taskProcessor;
            _time = time;
            _mapEntityViewManager = mapEntityViewManager;
            _clientSettings = clientSettings;
            _frameRateManager = frameRateManager;

            _view = view;
            _puppet = puppet;
        }

        public override void HandleEnter()
        {
            // Both flags are reset on each entry so values from a previous attack don't carry
            // over.
            _animationFinished = false;
            _hasHandledImpact = false;

            bool isKillingBlow = _view.LastDamageResult.SizeAfter <= 0;

            FaceTarget(_view, _view);

            _effectsManager.Apply(
                _view.VisualDefinition.BeginRangedAttackEffect.Id,
                _view,
                _view.IsLookingRight);

            if (_view.HasAnimation(_animationName))
            {
                _view.OnAnimationComplete += OnAnimationLoopCompleted;
                _view.OnAnimationTrigger += HandleAnimationTrigger;

                // Damage reported by any special effect counts as the impact. This handler is
                // subscribed only when the animation exists.
                _effectsManager.OnSpecialEffectDamage += HandleEffectDamage;

                _view.PlayAnimation(_animationName);
            }
            else
            {
                // Without an animation there is no trigger event, so the self effect plays
                // immediately.
                HandleAnimationTrigger();
            }

            // The killing-shot sound is used when the hit left the opponent's size at zero or
            // below and the key is not null.
            if (isKillingBlow && _view.AudioDefinition.KillingShotRangedAttack != null)
            {
                _view.PlaySoundEvent(_view.AudioDefinition.KillingShotRangedAttack);
            }
            else
            {
                _view.PlaySoundEvent(_view.AudioDefinition.RangedAttack);
            }

            // Fallback: if no damage event arrives within 1.3 seconds, the impact is applied
            // anyway.
            _impactDelayAsync = _taskProcessor.Delay(1.3f, _time);
            _impactDelayAsync.Wait(() =>
            {
                HandleImpact();
            });

            // The view goes idle straight away; the impact and the waiter completion still arrive
            // later through the event or the delay.
            _puppet.RevertToIdle(false);
        }

        private void OnAnimationLoopCompleted()
        {
            _animationFinished = true;
        }

        private void HandleAnimationTrigger()
        {
            var targets = new List<ISpecialEffectTarget>
            {
                _view,
                GetSpecialEffectTarget(_view, _mapEntityViewManager)
            };

            _effectsManager.Apply(
                _view.VisualDefinition.RangedSelfEffect.Id,
                targets,
                _view.IsLookingRight);
        }

        private void HandleEffectDamage(Int32 damageReceiveId)
        {
            HandleImpact();
        }

        private void HandleImpact()
        {
            // When the impact comes from the damage event, the pending delay is finished here. A
            // later call from the delay is then stopped by the flag below.
            if (_impactDelayAsync != null && !_impactDelayAsync.IsCompleted)
            {
                _impactDelayAsync.Complete();
            }

            if (_hasHandledImpact)
            {
                return;
            }
            _hasHandledImpact = true;

            var effectTarget = GetSpecialEffectTarget(_view, _mapEntityViewManager);

            // With no resolved target the impact is still marked handled, but no effect plays and
            // the waiter is not completed here.
            if (effectTarget == null)
            {
                return;
            }

            if (_view.LastDamageResult.HurtType == DamageHurtType.Massive && _clientSettings.Debug.CriticalHits)
            {
                _effectsManager.Apply(
                _view.VisualDefinition.CriticalRangedOpponentEffect.Id,
                effectTarget,
                _view.IsLookingRight);
            }
            else
            {
                _effectsManager.Apply(
                _view.VisualDefinition.RangedOpponentEffect.Id,
                effectTarget,
                _view.IsLookingRight);
            }

            // The damage handler is removed here rather than in HandleExit.
            _effectsManager.OnSpecialEffectDamage -= HandleEffectDamage;

            _puppet.CompleteWaiter(BattleTroopViewStateType.RangedAttack);
        }

        /// <summary>
        /// Becomes true only after the attack animation reports completion.
        /// </summary>
        public override bool IsFinished => _animationFinished;

        public override void HandleUpdate()
        {
            _frameRateManager.RequestHigherFrameRate();
        }

        public override void HandleExit()
        {
            _view.OnAnimationComplete -= OnAnimationLoopCompleted;
            _view.OnAnimationTrigger -= HandleAnimationTrigger;
        }
    }
}
