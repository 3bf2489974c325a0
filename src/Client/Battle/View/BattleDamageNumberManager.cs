/*
 * Shows floating damage numbers over troops and map entities during a battle. Facade damage
 * commands drive it: direct hits are shown through a zero-length async delay, while spell hits are
 * queued in _delayedDamageResults until the special-effects manager reports any effect complete,
 * and then all queued results play at once. For each result a screen point is taken from the map
 * entity's effect node or world position, or from the troop's head node. A pooled indicator is
 * spawned there and tracked in _activeBattleDamageIndicators until it reports completion. Once the
 * battle is no longer inconclusive, the manager unsubscribes from every event and despawns all
 * indicators still on screen.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Utilities;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleDamageNumberManager : IInitializable, IDisposable
    {
        private ISpecialEffectsManager _specialEffectsManager; 
        
        private BattleDamageIndicator.Pool _battleDamageIndicatorPool; 
        private AttackTriggerIndicator.Pool _attackTriggerIndicatorPool;
        private BattleViewManager _viewManager;
        private IClientBattleFacade _facade;

        private IAsyncTaskProcessor _asyncTaskProcessor;
        private ITime _time;
        private ICameraLookup _cameraLookup;
        private ICartographyConverter _cartographyConverter;

        private IMapEntityViewManager _mapEntityViewManager;
        private IClientSettings _clientSettings;
        
        /// <summary>
        /// Indicators currently on screen. An entry leaves when its OnComplete fires or when
        /// ClearAll despawns whatever remains.
        /// </summary>
        private List<BattleDamageIndicator> _activeBattleDamageIndicators;
        
        /// <summary>
        /// Passed to the async delay in PlayDamageIndicator. At zero the spawn waits no game time,
        /// but it still runs inside the processor's continuation.
        /// </summary>
        private const float _damageNumberDelay = 0.0f;
        /// <summary>
        /// Spell results waiting for an effect to finish, each paired with whether its target is a
        /// map entity.
        /// </summary>
        private List<(DamageResult, bool)> _delayedDamageResults = new List<(DamageResult, bool)>();
        
        private BattleSignals _battleSignals;

        [Inject]
        public BattleDamageNumberManager(ISpecialEffectsManager specialEffectsManager, BattleDamageIndicator.Pool battleDamageIndicatorPool, AttackTriggerIndicator.Pool attackTriggerIndicatorPool, BattleViewManager viewManager, IClientBattleFacade facade, IAsyncTaskProcessor asyncTaskProcessor, ITime time, ICameraLookup cameraLookup, ICartographyConverter converter, IMapEntityViewManager mapEntityViewManager, IClientSettings clientSettings, BattleSignals battleSignals)
        {
            _specialEffectsManager = specialEffectsManager;
            _battleDamageIndicatorPool = battleDamageIndicatorPool;
            _attackTriggerIndicatorPool = attackTriggerIndicatorPool;
            _viewManager = viewManager;
            _facade = facade;
            _asyncTaskProcessor = asyncTaskProcessor;
            _time = time;
            _cameraLookup = cameraLookup;
            _cartographyConverter = converter;
            _mapEntityViewManager = mapEntityViewManager;
            _clientSettings = clientSettings;
            _battleSignals = battleSignals;
            _activeBattleDamageIndicators = new List<BattleDamageIndicator>();
        }

        /// <summary>
        /// Each subscription here has a matching removal in Dispose. ClearAll also calls Dispose,
        /// so after a decided battle this manager no longer reacts to damage or effect events.
        /// </summary>
        public void Initialize()
        {
            _facade.Commands.OnDamage += HandleDamaged;
            _specialEffectsManager.OnSpecialEffectComplete += HandleSpecialEffectCompleted;
            _battleSignals.OnTroopDamage += HandleTroopDamage;
        }

        public void Dispose()
        {
            _facade.Commands.OnDamage -= HandleDamaged;
            _specialEffectsManager.OnSpecialEffectComplete -= HandleSpecialEffectCompleted;
            _battleSignals.OnTroopDamage -= HandleTroopDamage;
        }

        /// <summary>
        /// The call to Dispose only detaches handlers. The despawn loop below then returns every
        /// tracked indicator to the pool, after hiding it first.
        /// </summary>
        private void ClearAll()
        {
            Dispose();
            
            foreach (var indicator in _activeBattleDamageIndicators)
            {
                indicator.Hide();
                _battleDamageIndicatorPool.Despawn(indicator);
            }
            
            _attackTriggerIndicatorPool.Clear();
            _activeBattleDamageIndicators.Clear();
        }

        /// <summary>
        /// BattleSignals computes this outcome with the local team's commander first. Any value
        /// other than Inconclusive tears the display down.
        /// </summary>
        private void HandleTroopDamage(DamagePayload payload)
        {
            if (payload.BattleOutcome != BattleOutcome.Inconclusive)
            {
                ClearAll(); 
            }
        }
        
        /// <summary>
        /// effectId is not checked, so the completion of any effect flushes every queued spell
        /// result. The queue is emptied even when the battle is over, so results never carry over
        /// to a later effect.
        /// </summary>
        private void HandleSpecialEffectCompleted(ushort effectId)
        {
            if (IsBattleOngoing())
            {
                foreach (var (result, isMapEntity) in _delayedDamageResults)
                {
                    // Spell results get a fixed direction: left for map entities and for troops on
                    // the attacking team, right for everyone else. Unlike direct hits, the
                    // attacker's position plays no part.
                    var dir = isMapEntity || _facade.Commanders.Attacker.TeamId == _facade.Troops.Get(result.StateId).TeamId ? Vector2.left : Vector2.right;
                    PlayDamageIndicator(result, dir, isMapEntity);
                }
            }
            
            _delayedDamageResults.Clear();
        }
        
        private void HandleDamaged(OnDamagePayload payload)
        {
            if (_clientSettings.Debug.DisableBattleUIAndHoverElements)
            {
                return;
            }
            
            if (IsBattleOngoing())
            {
                // StateId is looked up among map entities or among troops, according to the
                // payload flag.
                Vector2Int defenderPosition = !payload.TargetIsMapEntity ? _facade.Troops.Get(payload.Result.StateId).Position : _facade.MapEntities.Get(payload.Result.StateId).Position;
                // When the target is a map entity, or when AttackerId is -1, the attacker position
                // is set to the defender's. The offset is then zero, and Unity's normalized
                // returns a zero direction.
                Vector2Int attackerPosition = payload.TargetIsMapEntity || payload.AttackerId == -1 ? defenderPosition : _facade.Troops.Get(payload.AttackerId).Position;
                PrepareAndPlayDamageIndicator(attackerPosition, defenderPosition, payload.Result, payload.TargetIsMapEntity);
            }
            else
            {
                ClearAll();
            }
        }

        private bool IsBattleOngoing()
        {
            return BattleCalculator.GetBattleOutcome(_facade.Commanders.Attacker, _facade.Commanders.Defender, _facade.Troops.All) == BattleOutcome.Inconclusive;
        }

        private void PrepareAndPlayDamageIndicator(Vector2Int attackerPosition, Vector2Int defenderPosition, DamageResult result, bool isMapEntity)
        {
            var attackerPos = _cartographyConverter.PointToWorld(attackerPosition.ToInt2());
            // This holds the offset from attacker to defender, not a position. For example, an
            // attacker at world (0,0,0) and a defender at (3,0,4) give (3,0,4), which normalizes
            // to (0.6,0,0.8). Passing that as a Vector2 drops z, so the direction sent is (0.6,0).
            var defenderPos = _cartographyConverter.PointToWorld(defenderPosition.ToInt2()) - attackerPos;
            var direction = new Vector3(defenderPos.x, defenderPos.y, defenderPos.z).normalized;
            
            // The direction computed above is discarded for spells. HandleSpecialEffectCompleted
            // derives its own direction when the queue is flushed.
            if (result.Type == DamageType.Spell)
            {
                _delayedDamageResults.Add((result, isMapEntity));
                return;
            }
            
            PlayDamageIndicator(result, direction, isMapEntity);
        }

        private void PlayDamageIndicator(DamageResult damageResult, Vector2 direction, bool isMapEntity)
        {
            _asyncTaskProcessor.Delay(_damageNumberDelay, _time).Wait(() =>
            {
                // A zero vector means no view was found, so nothing is spawned. A view that
                // projects exactly onto the screen origin would also be skipped.
                Vector3 screenPos = Vector3.zero;
                
                if (isMapEntity && _mapEntityViewManager.HasView(damageResult.StateId))
                {
                    var view = _mapEntityViewManager.GetView(damageResult.StateId);
                    // The position of a child tagged EffectNode is preferred. Without that child,
                    // the view's world position is used.
                    var effectTransform = view.WorldTransform.MonoTransform.FindChildWithTag("EffectNode");
                    
                    if (effectTransform != null)
                    {
                        screenPos = _cameraLookup.GetBrainCamera().WorldToScreenPoint(effectTransform.position);
                    }
                    else
                    {
                        screenPos = _cameraLookup.GetBrainCamera().WorldToScreenPoint(view.WorldPosition);
                    }
                }
                else if (_viewManager.HasTroopView(damageResult.StateId))
                {
                    // For troops, the number is anchored at the head node of the troop view.
                    screenPos = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_viewManager.GetTroopView(damageResult.StateId).CharacterNodes.HeadNode.position);
                }
                
                if (screenPos != Vector3.zero)
                {
                    var indicator = _battleDamageIndicatorPool.Spawn(screenPos, damageResult, direction, isMapEntity);
                    // The completion handler detaches itself, so a pooled indicator reused later
                    // starts with no leftover subscription.
                    indicator.OnComplete += HandleDamageIndicatorComplete;
                    _activeBattleDamageIndicators.Add(indicator);
                }
            });
        }

        /// <summary>
        /// Runs once per indicator when its animation completes. It unsubscribes, returns the
        /// indicator to the pool and stops tracking it.
        /// </summary>
        private void HandleDamageIndicatorComplete(BattleDamageIndicator indicator)
        {
            indicator.OnComplete -= HandleDamageIndicatorComplete;
            _battleDamageIndicatorPool.Despawn(indicator);
            _activeBattleDamageIndicators.Remove(indicator);
        }
    }
}
