/*
 * Drives a battle troop's view through a melee attack. On entering it plays a begin-attack effect
 * and faces the target. After a 0.2 second delay it hooks the view's animation events and starts
 * the "MeleeAttack" animation and sound. The animation's trigger event plays the self and opponent
 * hit effects and completes the puppet's MeleeAttack waiter, and the animation's completion sends
 * the puppet back to idle. Exit removes both handlers and completes the waiter again, so the
 * waiter is released even if the trigger never fired.
 */
namespace SongsOfConquest.Client.Battle
{
    using Fennelia.Cartography;
    using Fennelia.Utilities;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Client.Entities;
    using SongsOfConquest.Client.View.Effects;
    using UnityEngine;
    using DG.Tweening;
    using SongsOfConquest.Client.Settings;
    using VectorExtensions = global::VectorExtensions;

    public class MeleeAttackBattleTroopViewState : AbstractBattleTroopViewState
    {
        private const string _animationName = @"MeleeAttack";

        private IBattleTroopView _view;
        private IBattleTroopViewPuppet _puppet;
        private ISpecialEffectsManager _effectsManager;
        private ITime _time;
        private IAsyncTaskProcessor _taskProcessor;
        private IMapEntityViewManager _mapEntityViewManager;
        private IClientSettings _clientSettings;
        private readonly IFrameRateManager _frameRateManager;

        public override BattleTroopViewStateType StateToHandle => BattleTroopViewStateType.MeleeAttack;

        public MeleeAttackBattleTroopViewState(
            IBattleTroopView view, 
            IBattleTroopViewPuppet puppet,
            ISpecialEffectsManager effectsManager,
            ITime time, 
            IAsyncTaskProcessor taskProcessor,
            IMapEntityViewManager mapEntityViewManager,
            IClientSettings clientSettings,
            IFrameRateManager frameRateManager)
        {
            _effectsManager = effectsManager;
            _time = time;
            _taskProcessor = taskProcessor;
            _mapEntityViewManager = mapEntityViewManager;
            _clientSettings = clientSettings;
            _frameRateManager = frameRateManager;

            _view = view;
            _puppet = puppet;
        }

        /// <summary>
        /// Runs on the animation's trigger event. The opponent effect goes to whatever
        /// GetSpecialEffectTarget resolves for this view. The critical variant plays only when the
        /// last damage was Massive and the CriticalHits debug setting is on; otherwise the normal
        /// melee opponent effect plays.
        /// </summary>
        private void HandleTrigger()
        {
            _effectsManager.Apply(
                _view.VisualDefinition.MeleeSelfEffect.Id,
                _view,
                _view.IsLookingRight);

            var effectTarget = GetSpecialEffectTarget(_view, _mapEntityViewManager);

            if (_view.LastDamageResult.HurtType == DamageHurtType.Massive && _clientSettings.Debug.CriticalHits)
            {
                _effectsManager.Apply(
                _view.VisualDefinition.CriticalMeleeOpponentEffect.Id,
                effectTarget,
                _view.IsLookingRight);
            }
            else
            {
                _effectsManager.Apply(
                _view.VisualDefinition.MeleeOpponentEffect.Id,
                effectTarget,
                _view.IsLookingRight);
            }

            // Releases whatever waits on the MeleeAttack state at the moment of impact, not at the
            // end of the animation.
            _puppet.CompleteWaiter(BattleTroopViewStateType.MeleeAttack);
        }

        public override void HandleEnter()
        {
            // A troop size of zero or less after the hit, e.g. 3 before and 0 after, selects the
            // killing-blow sound in the delayed callback.
            bool isKillingBlow = _view.LastDamageResult.SizeAfter <= 0;

            _effectsManager.Apply(
                _view.VisualDefinition.BeginAttackEffect.Id,
                _view,
                _view.IsLookingRight);

            FaceTarget(_view, _view);

            // If the caster has no melee animation, skip straight to idle
            if (!_view.HasAnimation(_animationName))
            {
                _puppet.RevertToIdle(false);
            }

            // The delay runs on the injected time source. Handlers are attached only inside the
            // callback, so no animation event is handled during the 0.2 seconds.
            Async delayedAttackAsync = _taskProcessor.Delay(0.2f, _time);
            delayedAttackAsync.Wait(() =>
            {
                // Don't play the attack animation if the troop has left this state meanwhile
                if (_puppet.CurrentState != BattleTroopViewStateType.MeleeAttack)
                {
                    return;
                }

                _view.OnAnimationComplete += OnAnimationLoopCompleted;
                _view.OnAnimationTrigger += HandleTrigger;

                _view.PlayAnimation(_animationName);

                // A killing blow gets its own sound only when the audio definition gives a
                // non-empty key. Otherwise, and for any hit that is not lethal, the regular melee
                // sound plays.
                if (isKillingBlow && !string.IsNullOrEmpty(_view.AudioDefinition.KillingBlowMeleeAttack))
                {
                    _view.PlaySoundEvent(_view.AudioDefinition.KillingBlowMeleeAttack);
                }
                else
                {
                    _view.PlaySoundEvent(_view.AudioDefinition.MeleeAttack);
                }
            });
        }

        public override void HandleUpdate()
        {
            // Asks for a higher frame rate on every update while the attack state is active.
            _frameRateManager.RequestHigherFrameRate();
        }

        public override void HandleExit()
        {
            // These pair with the subscriptions made in the delayed callback. Removing a C# event
            // handler that was never added does nothing, which covers an exit during the delay.
            _view.OnAnimationComplete -= OnAnimationLoopCompleted;
            _view.OnAnimationTrigger -= HandleTrigger;
            _puppet.CompleteWaiter(BattleTroopViewStateType.MeleeAttack);
        }

        /// <summary>
        /// Raised when the attack animation finishes. If the puppet reference is null it logs the
        /// troop's id and reference instead of throwing; otherwise it returns the puppet to idle.
        /// </summary>
        private void OnAnimationLoopCompleted()
        {
            // Add extra null check to prevent "not set to an instance" errors
            // when the animation completes after the puppet/view has been destroyed or partially destroyed
            if (_puppet == null)
            {
                // Add more context about which view/unit this is happening for
                string viewInfo = _view != null && _view.TroopState != null ?
                    $"Id: {_view.TroopState.Id} Reference: {_view.TroopState.Reference}" :
                    "unknown";

                Debug.LogError($"Puppet is null! Cannot revert troop to idle. Troop info: {viewInfo}");
                return;
            }

            _puppet.RevertToIdle(false);
        }
    }
}
