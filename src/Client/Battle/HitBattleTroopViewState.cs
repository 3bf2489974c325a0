/*
 * Plays a troop being hit. Entry plays hit and impact sounds, starts the hit animation when the
 * view has one, applies a normal or massive damage effect, and turns the troop toward its
 * attacker. When the animation completes, or at once if there is none, it asks the puppet to
 * revert to idle. Exit completes the puppet's Hit waiter, which releases callers of TakeDamage or
 * ReactToLastReceivedDamage, and every update requests a higher frame rate.
 */
using System;
using UnityEngine;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle
{
    public class HitBattleTroopViewState : AbstractBattleTroopViewState
    {
        private IBattleTroopView _view;
        private IBattleTroopViewPuppet _puppet;
        private IClientBattleFacade _battleFacade;
        private ISpecialEffectsManager _effectsManager;
        private readonly IFrameRateManager _frameRateManager;

        private string _normalHitAnimationName = "Hit";
        /// <summary>
        /// Both names are "Hit", so massive damage picks the same animation as normal damage.
        /// </summary>
        private string _massiveHitAnimationName = "Hit";

        public override BattleTroopViewStateType StateToHandle
        {
            get { return BattleTroopViewStateType.Hit; }
        }

        public HitBattleTroopViewState(
            IBattleTroopView view, 
            IBattleTroopViewPuppet puppet, 
            IClientBattleFacade battleFacade, 
            ISpecialEffectsManager effectsManager,
            IFrameRateManager frameRateManager)
        {
            _effectsManager = effectsManager;
            _frameRateManager = frameRateManager;
            _battleFacade = battleFacade;
            _view = view;
            _puppet = puppet;
        }

        public override void HandleEnter()
        {
            this.PlayImpactEffects();

            if(_view.LastDamageResult.HurtType == DamageHurtType.Massive)
            {
                _effectsManager.Apply(
                    _view.VisualDefinition.ReceiveMassiveDamageEffect.Id, 
                    _view, 
                    _view.IsLookingRight);
            }
            else
            {
                _effectsManager.Apply(
                    _view.VisualDefinition.ReceiveDamageEffect.Id, 
                    _view, 
                    _view.IsLookingRight);
            }
        }

        private void PlayImpactEffects()
        {
            string impactSoundKey = _battleFacade.Troops.GetAudioDefinition(_view.LastAttackerTroopId)
                .GetImpactSoundKey(_view.AudioDefinition, _view.LastDamageResult.Type);

            _view.PlaySoundEvent(_view.AudioDefinition.Hit);
            _view.PlaySoundEvent(impactSoundKey);

            string animationToPlay = _normalHitAnimationName;
            if (_view.LastDamageResult.HurtType == DamageHurtType.Massive && _view.HasAnimation(_massiveHitAnimationName) == true)
            {
                animationToPlay = _massiveHitAnimationName;
            }

            if (_view.HasAnimation(animationToPlay) == true)
            {
                _view.OnAnimationComplete += OnAnimationCompleted;
                _view.PlayAnimation(animationToPlay);
            }
            else
            {
                // ChangeState cleared the ability flag before entering Hit, so this queues Idle;
                // because the default IsFinished is true, the next Tick then leaves Hit.
                _puppet.RevertToIdle(false);
            }
            _view.FaceTroop(_view.LastAttackerTroopId);
        }

        public override void HandleExit()
        {
            // The handler is removed here because exit can come before the animation completes.
            _view.OnAnimationComplete -= OnAnimationCompleted;

            _puppet.CompleteWaiter(BattleTroopViewStateType.Hit);
        }

        public override void HandleUpdate()
        {
            _frameRateManager.RequestHigherFrameRate(0.0f);
        }

        private void OnAnimationCompleted()
        {
            _puppet.RevertToIdle(false);
        }
    }
}
