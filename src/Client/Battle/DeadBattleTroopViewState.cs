/*
 * Plays a troop's death. Entry disables the collider, plays death and impact sounds, starts a
 * knockback bounce, plays the "Dead" animation when the view has one, applies damage and death
 * effects, and turns toward the attacker. Animator events raised during the death trigger
 * ground-hit effects and sound events. Each update eases the animator offset depth and the sprite
 * position and fades alpha toward 0.5. The puppet's Dead waiter is completed when the death
 * animation ends or when the state exits, and exit restores full alpha and the collider.
 */
using SongsOfConquest.Common.Battle;
using Fennelia.Cartography;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using Fennelia.Sound;
using SongsOfConquest.Client.Audio;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Client.View.Animation;

namespace SongsOfConquest.Client.Battle
{
    public class DeadBattleTroopViewState : AbstractBattleTroopViewState
    {
        private const string DeathAnimationName = "Dead";

        private IBattleTroopView _view;
        private IEventController _preImpactController;
        private IClientBattleFacade _battleFacade;
        private ISpecialEffectsManager _effectsManager;
        private ICartographyConverter _cartographyConverter;
        private IBattleTroopViewPuppet _puppet;
        private ISoundManager _soundManager;
        private IFactionLookup _factionLookup;
        private readonly IBattleTroopMovementDetector _movementDetector;
        private readonly IFrameRateManager _frameRateManager;

        private Transform _troopSpriteTransform;
        /// <summary>
        /// Created on first use by BounceBehaviour and then reused for later deaths of the same
        /// view.
        /// </summary>
        private TroopBounceBehaviour _bounceBehaviour;

        public override BattleTroopViewStateType StateToHandle
        {
            get { return BattleTroopViewStateType.Dead; }
        }

        private TroopBounceBehaviour BounceBehaviour
        {
            get
            {
                if (_bounceBehaviour == null)
                {
                    // The component is added to the container game object only on first access.
                    _bounceBehaviour = _view.ContainerTransform.MonoTransform.gameObject.AddComponent<TroopBounceBehaviour>();
                }

                return _bounceBehaviour;
            }
        }

        public DeadBattleTroopViewState(
            IBattleTroopView view, 
            IClientBattleFacade battleFacade, 
            ISpecialEffectsManager effectsManager, 
            ICartographyConverter cartographyConverter, 
            IBattleTroopViewPuppet puppet, 
            ISoundManager soundManager,
            IFactionLookup factionLookup,
            IBattleTroopMovementDetector movementDetector,
            IFrameRateManager frameRateManager)
        {
            _view = view;
            _battleFacade = battleFacade;
            _effectsManager = effectsManager;
            _cartographyConverter = cartographyConverter;
            _puppet = puppet;
            _soundManager = soundManager;
            _factionLookup = factionLookup;
            _movementDetector = movementDetector;
            _frameRateManager = frameRateManager;
        }

        public override void HandleEnter()
        {
            _view.DisableCollider();
            PlayImpactEffects();
            // This subscription is removed in CompleteAndClearAsync.
            _view.Animator.OnEventTrigger += HandleAnimatorEvent;

            _movementDetector.SignalTroopDead(_view.TroopState.Id, _view.TroopState.Position);

            // Looks for a child named "Sprite" and then "sprite"; if neither exists the field
            // stays null and HandleUpdate skips the sprite movement.
            _troopSpriteTransform = _view.ContainerTransform.MonoTransform.FindChildWithNameRecursively("Sprite");
            if (_troopSpriteTransform == null)
            {
                _troopSpriteTransform = _view.ContainerTransform.MonoTransform.FindChildWithNameRecursively("sprite");
            }
        }

        private void HandleAnimatorEvent(string eventKey)
        {
            if (eventKey == "HitGround")
            {
                _effectsManager.Apply(_view.VisualDefinition.HitGroundEffect.Id, _view, _view.IsLookingRight);
                _effectsManager.Apply(_view.VisualDefinition.HitGroundBloodEffect.Id, _view, _view.IsLookingRight);

                // The sound key is the unit's NameKeyNoPath with "HitGround" appended.
                string degasedDeathSoundKey = _factionLookup.GetUnit(_view.TroopState.Reference.FactionIndex, _view.TroopState.Reference.UnitIndex, _view.TroopState.Reference.UpgradeType).NameKeyNoPath + "HitGround";
                _soundManager.PostEvent(degasedDeathSoundKey, _view.WorldTransform.MonoTransform.gameObject);
                return;
            }

            // Any other event whose key contains "AnimationSoundTrigger" is posted unchanged as a
            // sound event.
            if(eventKey.Contains("AnimationSoundTrigger"))
            {
                string degasedAnimationSoundTriggerKey = eventKey;
                _soundManager.PostEvent(degasedAnimationSoundTriggerKey, _view.WorldTransform.MonoTransform.gameObject);
            }
        }

        private void PlayImpactEffects()
        {
            // The impact sound comes from the attacker's audio definition, chosen by this troop's
            // audio definition and the damage type.
            string impactSoundKey = _battleFacade.Troops.GetAudioDefinition(_view.LastAttackerTroopId)
                .GetImpactSoundKey(_view.AudioDefinition, _view.LastDamageResult.Type);

            _view.PlaySoundEvent(_view.AudioDefinition.Death);
            _view.PlaySoundEvent(impactSoundKey);

            HandleKnockback();

            // Without a "Dead" animation nothing listens for animation completion, so the Dead
            // waiter is completed only when the state exits.
            if (_view.HasAnimation(DeathAnimationName) == true)
            {
                _view.OnAnimationComplete += OnAnimationCompleted;
                _view.PlayAnimation(DeathAnimationName);
            }

            if (_view.LastDamageResult.HurtType == DamageHurtType.Massive)
            {
                _effectsManager.Apply(_view.VisualDefinition.ReceiveMassiveDamageEffect.Id, _view, _view.IsLookingRight);
            }
            else
            {
                _effectsManager.Apply(_view.VisualDefinition.ReceiveDamageEffect.Id, _view, _view.IsLookingRight);
            }

            _effectsManager.Apply(_view.VisualDefinition.ReceiveDamageDeathEffect.Id, _view, _view.IsLookingRight);

            _view.FaceTroop(_view.LastAttackerTroopId);
        }

        private void HandleKnockback()
        {
            IBattleTroopView troop = _view.ViewManager.GetTroopView( _view.LastAttackerTroopId );

            // Without an attacker view, the attacker is assumed at x 1000 when this troop is on
            // the attacking team and at x 0 otherwise; a troop at x 5 on the attacking team then
            // counts as left of it and is knocked toward x 4.
            float attackerX = _battleFacade.Teams.AttackingTeam.Id == _view.TroopState.TeamId ? 1000 : 0;
            if(troop != null)
            {
                attackerX = troop.WorldPosition.x;
            }

            bool isLeft = _view.WorldPosition.x < attackerX;
            byte fromElevation = _battleFacade.Level.GetElevation( _view.HexPosition );
            // The knockback target is the neighbouring hex on the same row, on the side away from
            // the attacker.
            Vector2Int targetHexPoint = new Vector2Int( _view.HexPosition.x + (isLeft ? -1 : 1), _view.HexPosition.y );
            byte toElevation = _battleFacade.Level.GetElevation( targetHexPoint );

            IBattleTroopState troopState = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, targetHexPoint);
            IMapEntity mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, targetHexPoint);
            byte decorationId = _battleFacade.Level.GetDecoration(targetHexPoint);
            // The height change is the elevation difference times ElevationStep; going from
            // elevation 3 to 1 gives -2 steps, a drop.
            float heightDiff = ((float)toElevation - fromElevation) * _cartographyConverter.ElevationStep;

            bool isTheWaterHazard = _battleFacade.Level.GetWater(targetHexPoint) > 0;

            AnimationCurve curveToUse = _view.VisualDefinition.DeathKnockbackCurve;

            // The sideways knockback is cancelled when the target hex has a decoration, map
            // entity, troop or water, lies higher, or when the knockback curve ends below 0.5
            // while the elevation changes at all.
            if ( decorationId != 0 || mapEntity != null || troopState != null || heightDiff > 0 || isTheWaterHazard || (curveToUse[curveToUse.length - 1].value < 0.5f && heightDiff != 0))
            {
                heightDiff = 0;
                // A flat curve and zero height keep the troop in its hex while the bounce still
                // plays.
                curveToUse = AnimationCurve.Constant(0.0f, 1.0f, 0f);
                
            }

            BounceBehaviour.PlayBounce(_view.VisualDefinition.DeathBounceCurve, curveToUse, heightDiff, _view.VisualDefinition.DeathBounceDuration, isLeft);
        }

        public override void HandleExit()
        {
            // HandleUpdate fades alpha to 0.5, so exit restores it.
            _view.Animator.Alpha = 1.0f;
            _view.EnableCollider();

            // Completing here as well covers views without a death animation and deaths left
            // before the animation ends.
            this.CompleteAndClearAsync();
        }

        private void OnAnimationCompleted()
        {
            this.CompleteAndClearAsync();
        }

        /// <summary>
        /// Running this both on animation end and on exit is harmless for the waiter, because
        /// CompleteWaiter ignores a state with no pending entry.
        /// </summary>
        private void CompleteAndClearAsync()
        {
            _view.Animator.OnEventTrigger -= HandleAnimatorEvent;
            _view.OnAnimationComplete -= OnAnimationCompleted;

            //This is to remove the waiter when the state is automatically completed.
            _puppet.CompleteWaiter(BattleTroopViewStateType.Dead);
        }

        public override void HandleUpdate()
        {
          
            const float animateToTime = 0.025f;
            const float alphaTime = 0.25f;
            // The velocity starts at zero on every call, so each SmoothDamp step begins from rest.
            float throwaway = 0.0f;

            Vector3 linearOffset = _view.Animator.Offset;
            // The depth offset eases toward 0 with a smoothing time of 0.025 seconds.
            linearOffset.z = Mathf.SmoothDamp(linearOffset.z, 0.0f, ref throwaway, animateToTime);
            _view.Animator.Offset = linearOffset;

            if (_troopSpriteTransform != null)
            {
                // The sprite moves toward local (0, 0, -0.01) by a fraction of 10 times the frame
                // time each frame.
                _troopSpriteTransform.localPosition = Vector3.Lerp(_troopSpriteTransform.localPosition, Vector3.back * 0.01f, Time.deltaTime * 10);
            }

            // Once alpha has reached 0.5, the rest of the update is skipped, including the frame
            // rate request below.
            if(_view.Animator.Alpha <= 0.5f)
            {
                return;
            }

            _view.Animator.Alpha = Mathf.SmoothDamp(_view.Animator.Alpha, 0.5f, ref throwaway, alphaTime);

            if(BounceBehaviour.IsBouncing)
            {
                // Asks for a higher frame rate while the death bounce is still playing.
                _frameRateManager.RequestHigherFrameRate(0.0f);
            }
        }
    }
}
