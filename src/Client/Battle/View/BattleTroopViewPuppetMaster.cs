/*
 * Turns battle command events and special-effect events into troop animations and view updates. It
 * also hands delays and animation handles to the command waiter, so later commands wait until the
 * visuals finish. It tracks the view and puppet of the troop whose turn it is and refreshes them
 * on each new turn; this pair drives the AI pacing delays and ability animations. Teleports are
 * recorded in two slots until a teleport-type effect completes. Troops hit by explosive barrels
 * via a spell are queued in HandleDamage and made to react on the next special-effect hit.
 * Initialize subscribes every handler and Dispose removes the same set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Spells;
using Zenject;
using TroopAbilityType = SongsOfConquest.TroopAbilityType;
using Vector2Int = UnityEngine.Vector2Int;
using DamageType = SongsOfConquest.Common.Battle.DamageType;
using ITroopAbilityDefinition = SongsOfConquest.Common.ITroopAbilityDefinition;
using BattleSpecialEffectType = SongsOfConquest.BattleSpecialEffectType;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleTroopViewPuppetMaster: IInitializable, IDisposable
    {
        /// <summary>
        /// Raised through SafeInvoke once a troop's move animation ends, with that troop's state.
        /// It fires before the move's Async is completed, so listeners run while the command waiter
        /// is still held.
        /// </summary>
        public Action<IBattleTroopState> OnMoveComplete;
        
        private IBattleViewManager _viewManager;
        private IClientBattleFacade _battleFacade;
        private ISpecialEffectsManager _effectsManager;
        private ICommandWaiter _commandWaiter;
        private ITroopAbilityUtility _abilityUtility;
        private readonly IClientSettings _clientSettings;
        private readonly ITutorialManager _tutorialManager;
        private readonly IFrameRateManager _frameRateManager;

        /// <summary>
        /// The current-turn troop. It is null after a new turn whose troop view is missing,
        /// disabled or dead, and TryAddAiDelay then adds no delay.
        /// </summary>
        private IBattleTroopViewPuppet _currentTroopPuppet = null;
        private IBattleTroopView _currentTroopView = null;
        
        /// <summary>
        /// The first teleport fills slot 1; any later teleport while slot 1 is still set overwrites
        /// slot 2. A slot is freed only when its view is still valid at the time a teleport effect
        /// completes.
        /// </summary>
        private IBattleTroopView _latestTeleportingTroopView1 = null;
        private IBattleTroopView _latestTeleportingTroopView2 = null;
        
        /// <summary>
        /// Ids that took ExplosiveBarrelViaSpell damage. Their hit reaction is deferred until the
        /// next HandleSpecialEffectHit. Add does no duplicate check.
        /// </summary>
        private List<int> _troopsHitByExplosiveBarrels = new List<int>();
        
        [Inject]
        public BattleTroopViewPuppetMaster(IBattleViewManager viewManager,
            IClientBattleFacade battleFacade,
            ISpecialEffectsManager effectsManager,
            ICommandWaiter commandWaiter,
            ITroopAbilityUtility abilityUtility,
            IClientSettings clientSettings,
            ITutorialManager tutorialManager,
            IFrameRateManager frameRateManager)
        {
            _viewManager = viewManager;
            _battleFacade = battleFacade;
            _effectsManager = effectsManager;
            _commandWaiter = commandWaiter;
            _abilityUtility = abilityUtility;
            _clientSettings = clientSettings;
            _tutorialManager = tutorialManager;
            _frameRateManager = frameRateManager;
        }

        public void Initialize()
        {
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            _battleFacade.Commands.OnDamage += HandleDamage;
            _battleFacade.Commands.OnAttack += HandleAttack;
            _battleFacade.Commands.OnMoved += HandleMoved;
            _battleFacade.Commands.OnPushed += HandlePushed;
            _battleFacade.Commands.OnBurrowUp += HandleBurrowUp;
            _battleFacade.Commands.OnBullRushed += HandleBullRushed;
            _battleFacade.Commands.OnSpellCasted += HandleSpellCasted;
            _battleFacade.Commands.OnTeleported += HandleTroopTeleported;
            
            _effectsManager.OnSpecialEffectDamage += HandleSpecialEffectHit;
            _effectsManager.OnSpecialEffectComplete += HandleSpecialEffectComplete;
            
            _battleFacade.Commands.OnTroopAbilityActivationBegun += HandleAbilityBegin;
            _battleFacade.Commands.OnTroopAbilityActivationCompleted += HandleAbilityActivationCompleted;
            _battleFacade.Commands.OnTroopAbilityDeactivated += HandleAbilityDeactivated;
            

            // Seeds the current troop from the facade so a troop that is already active gets
            // tracked without waiting for an OnNewTurn. Unlike HandleNewTurn, there is no validity
            // or liveness check here.
            _currentTroopPuppet = _viewManager.GetTroopViewPuppet(_battleFacade.Troops.Current.Id);
            _currentTroopView = _viewManager.GetTroopView(_battleFacade.Troops.Current.Id);
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _battleFacade.Commands.OnDamage -= HandleDamage;
            _battleFacade.Commands.OnAttack -= HandleAttack;
            _battleFacade.Commands.OnMoved -= HandleMoved;
            _battleFacade.Commands.OnPushed -= HandlePushed;
            _battleFacade.Commands.OnBurrowUp -= HandleBurrowUp;
            _battleFacade.Commands.OnBullRushed -= HandleBullRushed;
            _battleFacade.Commands.OnSpellCasted -= HandleSpellCasted;
            _battleFacade.Commands.OnTeleported -= HandleTroopTeleported;
            _effectsManager.OnSpecialEffectDamage -= HandleSpecialEffectHit;
            _effectsManager.OnSpecialEffectComplete -= HandleSpecialEffectComplete;
            
            _battleFacade.Commands.OnTroopAbilityActivationBegun -= HandleAbilityBegin;
            _battleFacade.Commands.OnTroopAbilityActivationCompleted -= HandleAbilityActivationCompleted;
            _battleFacade.Commands.OnTroopAbilityDeactivated -= HandleAbilityDeactivated;
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            //Reset the position if they have not finished their move animation to prevent weird bugs
            
            if (_currentTroopPuppet != null && _currentTroopView != null && IsViewValidAndAlive(_currentTroopView) && _currentTroopPuppet.CurrentState != BattleTroopViewStateType.Idle && _currentTroopPuppet.CurrentState != BattleTroopViewStateType.UsingAbility)
            {
                // The previous troop is forced idle only while it is still alive and in some state
                // other than Idle or UsingAbility, so a running ability animation is left alone.
                _currentTroopPuppet.SetAsIdle();
            }
            
            // Cleared before the lookup so that a missing or dead new troop leaves no stale
            // reference behind.
            _currentTroopPuppet = null;
            _currentTroopView = null;

            var newView = _viewManager.GetTroopView(payload.NewTroopId);

            if (!IsViewValidAndAlive(newView))
                return;

            _currentTroopView = newView;
            
            _currentTroopPuppet = _viewManager.GetTroopViewPuppet(payload.NewTroopId);

            // Burrowing troops skip the turn sound, the idle reset and the AI delay;
            // HandleBurrowUp sets them idle later.
            if (!_currentTroopView.TroopState.IsBurrowing)
            {
                _currentTroopView.PlaySoundEvent(_currentTroopView.AudioDefinition.GetsTurn);
                _currentTroopPuppet.SetAsIdle();

                // For an AI troop this waits 0.3 plus the configured extra; for example, an extra
                // of 0.5 makes 0.8.
                TryAddAiDelay(0.3f);
            }
            
            // Reached only when the new troop's view is valid, because of the early return above.
            _frameRateManager.RequestHigherFrameRate(1f);
        }

        private void HandleSpellCasted(SpellCastResponse obj)
        {
            // Every spell cast raises the frame rate and, on an AI turn, adds a 1.8 wait plus the
            // configured extra.
            _frameRateManager.RequestHigherFrameRate(4f);
            
            TryAddAiDelay(1.8f);
        }

        private void HandleSpecialEffectComplete(ushort effectType)
        {
            // The effect arrives as a ushort and is cast to the effect enum before it is checked.
            if (IsTeleportSpellEffect((BattleSpecialEffectType) effectType))
            {
                if (IsViewValidAndAlive(_latestTeleportingTroopView1))
                {
                    // Realigns the view with the position held in its troop state and resets its
                    // facing, then frees the slot for the next teleport.
                    _latestTeleportingTroopView1.SetHexPosition(_latestTeleportingTroopView1.TroopState.Position);
                    _latestTeleportingTroopView1.ResetLookDirection();
                    _latestTeleportingTroopView1 = null;
                }
                
                if (IsViewValidAndAlive(_latestTeleportingTroopView2))
                {
                    _latestTeleportingTroopView2.SetHexPosition(_latestTeleportingTroopView2.TroopState.Position);
                    _latestTeleportingTroopView2.ResetLookDirection();
                    _latestTeleportingTroopView2 = null;
                }
            }
        }

        private void HandleSpecialEffectHit(int id)
        {
            //We remove our id in case it has been added by an explosive barrel on us
            if (_troopsHitByExplosiveBarrels.Contains(id))
            {
                // Remove drops one occurrence of id, so the troop that the effect hit does not
                // react twice.
                _troopsHitByExplosiveBarrels.Remove(id);
            }
            
            //The others on the list are going to react to the barrel's exploson. Currently, they are handled separately.
            foreach (var troopId in _troopsHitByExplosiveBarrels)
            {
                _viewManager.GetTroopViewPuppet(troopId).ReactToLastReceivedDamage();
            }
            // Cleared so that each queued troop reacts only once.
            _troopsHitByExplosiveBarrels.Clear();

            var view = _viewManager.GetTroopView(id);

            // Unlike IsViewValidAndAlive, this check does not require the troop to be alive. A
            // stored result of type Ranged plays no reaction here.
            if (view == null || !view.IsEnabled || view.LastDamageResult.Type == DamageType.Ranged)
                return;

            _viewManager.GetTroopViewPuppet(id).ReactToLastReceivedDamage();
        }

        private void HandlePushed(IBattleTroopState troopState, bool didAbortTurn)
        {
            var troopView = _viewManager.GetTroopView(troopState.Id);

            if (!IsViewValidAndAlive(troopView))
                return;

            // The view's HexPosition is still the old spot and the state already holds the
            // destination, so the push animates between the two. The wait key carries the troop's
            // Reference.
            _commandWaiter.Wait(_viewManager.GetTroopViewPuppet(troopState.Id).PerformBeingPushed(troopView.HexPosition, troopState.Position), $"{GetType().Name}_HandlePushed_{troopState.Reference}");
        }

        private void HandleBurrowUp(IBattleTroopState troopState, bool didAbortTurn)
        {
            var troopView = _viewManager.GetTroopView(troopState.Id);

            // No view validity check here; the position comes from the facade's troop lookup, not
            // from the event's state.
            troopView.SetHexPosition(_battleFacade.Troops.Get(troopState.Id).Position);
            troopView.ResetLookDirection();
            _viewManager.GetTroopViewPuppet(troopState.Id).SetAsIdle();

            // An AI troop waits 1 plus the configured extra after surfacing.
            TryAddAiDelay(1f);
        }
        
        private void HandleBullRushed(IBattleTroopState troopState, Vector2Int[] path)
        {
            var troopView = _viewManager.GetTroopView(troopState.Id);

            if (!IsViewValidAndAlive(troopView))
                return;

            // Plays the BullRush ability along the given path; the command waiter holds until it
            // finishes.
            _commandWaiter.Wait(_viewManager.GetTroopViewPuppet(troopState.Id).PerformAbility(TroopAbilityType.BullRush, null, path), $"{GetType().Name}_HandleBullRushed_{troopState.Reference}");
        }

        private void HandleMoved(IBattleTroopState troop, List<Vector2Int> path, int previousMovesLeft)
        {
            var troopView = _viewManager.GetTroopView(troop.Id);
            
            if (!IsViewValidAndAlive(troopView))
                return;
            
            // The Async is registered with the waiter before the move animation starts, so the
            // waiter blocks until the callback below completes it.
            var moveAsync = new Async();

            _commandWaiter.Wait(moveAsync, $"{GetType().Name}_HandleMoved_{troop.Reference}");
            
            _viewManager.GetTroopViewPuppet(troop.Id).PerformMove(path).Wait(() =>
            {
                // Zone-of-control check: after moving, the troop may still attack if it can attack
                // at all and has any attackable enemy or map entity from where it stands.
                var zocAttackAvailable = troop.GetCanAttackAtAll() && (_battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(troop).Any() || _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(troop).Any());
                
                // The turn is about to end, so a 0.5 delay is tied to the EndBattleTurnCommand
                // response. Example: MovesLeft 0 with an enemy in reach adds no delay.
                if (troop.MovesLeft <= 0 && !zocAttackAvailable)
                {
                    _commandWaiter.WaitForType(0.5f, typeof(EndBattleTurnCommand.Response));
                }

                OnMoveComplete?.SafeInvoke(troop);
                moveAsync.Complete();
            });
        }

        private void HandleAttack(OnAttackPayload payload)
        {
            var hitView = _viewManager.GetTroopView(payload.Result.StateId);
            
            if(IsViewValidAndAlive(hitView))
            {
                // The target records its attacker and the damage result before the attacker
                // animates, but only if the target is still valid and alive.
                hitView.SetLastAttackerTroopId(payload.AttackerId);
                hitView.SetLastDamageResult(false, payload.Result);
            }
            
            var view = _viewManager.GetTroopView(payload.AttackerId);
            
            if (!IsViewValidAndAlive(view))
                return;

            _commandWaiter.Wait(_viewManager.GetTroopViewPuppet(payload.AttackerId).PerformAttack(payload.DidAttackMapEntity, payload.Result), $"{GetType().Name}_HandleAttack");
        }
        
        private void HandleDamage(OnDamagePayload payload)
        {
            // Damage to map entities plays nothing here.
            if (payload.TargetIsMapEntity)
                return;
            
            var view = _viewManager.GetTroopView(payload.Result.StateId);

            if (view == null || !view.IsEnabled)
                return;

            // The result is stored for every type before the filters below, so later reactions
            // through ReactToLastReceivedDamage and the Ranged check in HandleSpecialEffectHit can
            // read it.
            view.SetLastDamageResult(false, payload.Result);


            // Spell damage plays no hit animation here; HandleSpecialEffectHit reacts using the
            // stored result.
            if (payload.Result.Type == DamageType.Spell)
                return;

            if (payload.Result.Type == DamageType.Bacteria)
            {
                // During an AI-controlled current turn, bacteria damage adds a fixed 0.55 wait,
                // then falls through to the normal hit animation.
                var isAi = _currentTroopView?.IsAiControlled ?? false;

                if (isAi)
                {
                    _commandWaiter.Wait(0.55f);
                }
            }
            
            if (payload.Result.Type == DamageType.ExplosiveBarrelViaSpell)
            {
                // Barrel damage from a spell is only queued; HandleSpecialEffectHit plays the
                // reaction.
                _troopsHitByExplosiveBarrels.Add(payload.Result.StateId);
                return;
            }

            // Splash hits are not waited on, so several splash targets animate together. A direct
            // hit is waited on under a fixed key with 5f passed as well.
            if (payload.IsSplashDamage)
            {
                _viewManager.GetTroopViewPuppet(payload.Result.StateId).TakeDamage(payload.Result);
            }
            else
            {
                _commandWaiter.Wait(_viewManager.GetTroopViewPuppet(payload.Result.StateId).TakeDamage(payload.Result), $"{GetType().Name}_HandleDamage", 5f);
                
                if (payload.Result.AttackTrigger == AttackTrigger.Opportunity)
                {
                    //ZOC Tutorial
                    if (_battleFacade.Teams.GetIsLocal(view.TroopState.TeamId))
                    {
                        // The zone-of-control tutorial runs only when the damaged troop is on a
                        // local team and the local team in control has its AI mode off.
                        if (_battleFacade.Teams.Get(_battleFacade.Teams.LocalTeamIdInControl)?.AiMode == AiMode.Off)
                        {
                            _commandWaiter.Wait(_tutorialManager.ShowTutorial(TutorialType.ZoC), $"{GetType().Name}_ZoC_Tutorial");
                        }
                    }
                }
            }


        }

        private void HandleTroopTeleported(IBattleTroopState troop)
        {
            var view = _viewManager.GetTroopView(troop.Id);

            if (!IsViewValidAndAlive(view))
                return;

            // Fills slot 1 first and uses slot 2 while slot 1 is still held.
            if (_latestTeleportingTroopView1 == null)
            {
                _latestTeleportingTroopView1 = view;
            }
            else
            {
                _latestTeleportingTroopView2 = view;
            }
        }

        private bool IsViewValidAndAlive(IBattleTroopView view)
        {
            // Passes only for a non-null, enabled view whose troop is alive.
            return view != null && view.IsEnabled && view.TroopState.GetIsAlive();
        }

        private bool IsTeleportSpellEffect(BattleSpecialEffectType effectType)
        {
            switch (effectType)
            {
                // Exactly these three effects count as teleports for the slot snapping in
                // HandleSpecialEffectComplete.
                case BattleSpecialEffectType.Teleport:
                case BattleSpecialEffectType.RiftArcher:
                case BattleSpecialEffectType.VoidRealmReturn:
                    return true;
            }
            
            return false;
        }

        private void HandleAbilityBegin(int troopId, TroopAbilityType type, Vector2Int? position)
        {
            // Runs before the ignore check, so even ignored abilities raise the frame rate.
            _frameRateManager.RequestHigherFrameRate(2f);
            
            if (type.IgnoreAbilityBegunCommand()) return;
            
            var troopView = _viewManager.GetTroopView(troopId);

            // The view is checked for troopId, but the animation below plays on the current-turn
            // troop's view and puppet.
            if (!IsViewValidAndAlive(troopView) || _currentTroopPuppet == null)
            {
                return;
            }

            var animation = type.GetAnimationName();
            
            if (_currentTroopView.HasAnimation(animation))
            {
                // Plays only if the current view has the ability's animation. The definition's
                // DelayBeforeAbilityEffects wait below applies either way.
                _commandWaiter.Wait(_currentTroopPuppet.PerformAbility(type, position), $"{GetType().Name}_HandleAbilityBegin_{type}");
            }

            var definition = _abilityUtility.GetAbilityDefinition(type);

            _commandWaiter.Wait(definition.DelayBeforeAbilityEffects);
        }

        private void HandleAbilityActivationCompleted(int troopId, TroopAbilityType type)
        {
            var definition = _abilityUtility.GetAbilityDefinition(type);
            
            // The definition's delay before the new turn is tied to the EndBattleTurnCommand
            // response.
            _commandWaiter.WaitForType(definition.DelayBeforeNewTurn, typeof(EndBattleTurnCommand.Response));
        }
        
        private void HandleAbilityDeactivated(int troopId, bool wasAborted, TroopAbilityType type)
        {
            var view = _viewManager.GetTroopView(troopId);
            var puppet = _viewManager.GetTroopViewPuppet(troopId);

            if (!IsViewValidAndAlive(view) || puppet == null)
            {
                return;
            }

            // Returns the troop's puppet to idle when its view is valid and alive and the puppet
            // exists.
            puppet.SetAsIdle();
        }

        private void TryAddAiDelay(float delay)
        {
            var isAi = _currentTroopView?.IsAiControlled ?? false;

            if (isAi)
            {
                // The setting is cast to float before dividing by 10, so tenths are kept. Example:
                // 5 gives 0.5, and a 1.8 spell delay becomes 2.3.
                var extra = (float) _clientSettings.ExtraBattleDelays / 10;
                
                _commandWaiter.Wait(delay + extra);
            }
        }
    }
}
