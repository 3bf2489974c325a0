/*
 * Keeps the battle scene's entity views in step with battle state. On initialize it builds a view
 * for every enabled entity that is visible in game and has a view component. After that it reacts
 * to creation, destruction, damage and health-pool removal commands from the battle facade. Every
 * destruction goes through HandleMapEntityDestroyed, which plays the view's destroy effect and
 * removes the view once that effect is done. Spell kills wait in two pending sets until the
 * effects manager reports a special-effect hit, so the view outlives the bolt; other kills are
 * destroyed at once.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Entities.Battle {
    public class BattleMapEntityViewManager : MapEntityViewManager, IBattleMapEntityManager {
        /// <summary>
        /// Entities with this blueprint get the typed wait in HandleDamage instead of the plain
        /// melee and ranged pause.
        /// </summary>
        private const ushort BarrelBlueprintId = 23;

        private IClientBattleFacade _battleFacade;
        private ISceneLoadingWaiter _loadingWaiter;
        private ISpecialEffectsManager _effectsManager;
        private ICommandWaiter _commandWaiter;
        /// <summary>
        /// True only while Initialize builds the starting views. During that time destroy handling
        /// returns early and newly created views play no create effect.
        /// </summary>
        private bool _isLoading;

        [Inject]
        public BattleMapEntityViewManager(IClientBattleFacade battleFacade, ISceneLoadingWaiter loadingWaiter,
            IMapEntityViewFactory viewFactory, ISpecialEffectsManager effectsManager, ICommandWaiter commandWaiter) :
            base(viewFactory) {
            this._battleFacade = battleFacade;
            this._loadingWaiter = loadingWaiter;
            this._effectsManager = effectsManager;
            this._commandWaiter = commandWaiter;
        }

        /// <summary>
        /// Event handlers are attached first. The view build then runs between registering a handle
        /// with the loading waiter and completing it, so loading is held for exactly that build.
        /// </summary>
        public override void Initialize() {
            _battleFacade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
            _battleFacade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
            _battleFacade.Commands.OnDamage += HandleDamage;
            _battleFacade.Commands.OnBacteriaRemoved += HandleBacteriaRemoved;
            _effectsManager.OnSpecialEffectDamage += HandleSpecialEffectHit;
            
            _isLoading = true;
            var mapEntityCreationHandle = new Async();
            _loadingWaiter.WaitFor(mapEntityCreationHandle, "Spawning Map Entities");
            CreateMapEntityViews();
            mapEntityCreationHandle.Complete();
            _isLoading = false;
        }
        
        /// <summary>
        /// Detaches the five handlers attached in Initialize before the base class clears every
        /// view.
        /// </summary>
        public override void Dispose() {
            _battleFacade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
            _battleFacade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
            _battleFacade.Commands.OnDamage -= HandleDamage;
            _battleFacade.Commands.OnBacteriaRemoved -= HandleBacteriaRemoved;
            _effectsManager.OnSpecialEffectDamage -= HandleSpecialEffectHit;
            base.Dispose();
        }

        /// <summary>
        /// Removing a health-pool bacteria from an entity that still has a view counts as that
        /// entity's destruction. Other bacteria types and ids without a view are ignored.
        /// </summary>
        private void HandleBacteriaRemoved(int id, BacteriaReference bacteriaReference) {
            if(bacteriaReference.BacteriaType == BacteriaTypes.HealthPool && HasView(id)) {
                HandleMapEntityDestroyed(id);
            }
        }

        private void HandleDamage(OnDamagePayload payload) {
            if (!payload.TargetIsMapEntity) {
                return;
            }
            
            // A lethal hit's timing depends on its damage type. Spell kills wait for a hit on
            // their own id, barrel kills by spell wait for any hit, and every other type destroys
            // the view right away.
            if (payload.Result.HealthAfter <= 0) {
                // In some situations we want to destroy the object after the 
                // bolt hits (explosive barrels), but for normal damage we
                // want to destroy them before visuals resolve (mortars)
                if (payload.Result.Type == DamageType.Spell) {
                    _entitiesToBeDestroyed.Add(payload.Result.StateId);
                } else if(payload.Result.Type == DamageType.ExplosiveBarrelViaSpell) {
                    _barrelsToBeDestroyed.Add(payload.Result.StateId);
                } else {
                    HandleMapEntityDestroyed(payload.Result.StateId);
                }
            }
            
            var entity = _battleFacade.MapEntities.Get(payload.Result.StateId);
            // Non-barrel targets of single-target melee or ranged hits pause commands for half a
            // second. Splash hits and all other damage types add no pause here.
            if (entity.BlueprintId != BarrelBlueprintId) {
                if (payload.Result.Type == DamageType.Melee || payload.Result.Type == DamageType.Ranged) {
                    if (!payload.IsSplashDamage) {
                        _commandWaiter.Wait(0.5f);
                    }
                }
            }              
            
            // Barrels cause large delays, so we don't want to perma freeze the player, we just want to pause them
            // for a short time so they don't get a bunch of commands at the same time
            if (entity.BlueprintId == BarrelBlueprintId) {
                // Barrel hits always use the typed wait tied to EndBattleTurnCommand.Response,
                // whatever the damage type.
                _commandWaiter.WaitForType(0.6f, typeof(EndBattleTurnCommand.Response));
            }
        }
        
        /// <summary>
        /// Ids killed by a Spell hit. Each one is destroyed only when a special-effect hit arrives
        /// for that same id.
        /// </summary>
        private HashSet<int> _entitiesToBeDestroyed = new HashSet<int>();
        /// <summary>
        /// Ids of barrels killed via a spell. All of them are destroyed together on the next
        /// special-effect hit, whatever id that hit carries.
        /// </summary>
        private HashSet<int> _barrelsToBeDestroyed = new HashSet<int>();
        
        /// <summary>
        /// Each id must leave its pending set before HandleMapEntityDestroyed is called, because
        /// that method ignores ids that are still pending. Example: barrels 7 and 9 are pending and
        /// a hit for 7 arrives. Both are copied out, the set is cleared, and then both views are
        /// destroyed.
        /// </summary>
        private void HandleSpecialEffectHit(int id) {
            var wasPendingBarrel = _barrelsToBeDestroyed.Remove(id);
            
            if (_entitiesToBeDestroyed.Contains(id)) {
                _entitiesToBeDestroyed.Remove(id);
                HandleMapEntityDestroyed(id);
            }
            
            // The destroy loop runs over this copy, and by then the set is empty, so the pending
            // check in HandleMapEntityDestroyed no longer blocks these ids.
            var barrelsToDestroy = new HashSet<int>(_barrelsToBeDestroyed);
            if (wasPendingBarrel) {
                barrelsToDestroy.Add(id);
            }
            _barrelsToBeDestroyed.Clear();
            foreach (var barrelId in barrelsToDestroy) {
                HandleMapEntityDestroyed(barrelId);
            }
        }

        /// <summary>
        /// Clear empties any earlier views first, so a repeated build starts from nothing. Disabled
        /// entities, and those AddEntity rejects, get no view.
        /// </summary>
        private void CreateMapEntityViews() {
            Clear();
            
            var mapEntities = _battleFacade.MapEntities;
            foreach (var entity in mapEntities.All) {
                if (entity.IsEnabled) {
                    AddEntity(entity);
                }
            }
        }

        /// <summary>
        /// Returns false and adds nothing for entities hidden in game or lacking a view component;
        /// HandleMapEntityCreated uses the result to decide whether to play a create effect. The
        /// grid point comes from the x and y of the entity's position.
        /// </summary>
        private bool AddEntity(IMapEntity mapEntity) {
            if (!mapEntity.IsVisibleInGame) {
                return false;
            }

            if (!mapEntity.HasComponent<IViewComponent>()) {
                return false;
            }
            
            Add(mapEntity.Id, mapEntity.BlueprintId, new Vector2Int(mapEntity.Position.x, mapEntity.Position.y));
            return true;
        }

        /// <summary>
        /// Ids whose destruction has begun. Nothing ever removes an id from this set, so a second
        /// destroy request for the same id is ignored, even while its effect still plays and
        /// HasView is still true.
        /// </summary>
        private HashSet<int> _destroyedEntities = new HashSet<int>();
        
        /// <summary>
        /// Skipped while loading, for ids without a view, for ids already being destroyed, and for
        /// ids still waiting in either pending set.
        /// </summary>
        private void HandleMapEntityDestroyed(int entityId) {
            if (_isLoading  || !HasView(entityId) || _destroyedEntities.Contains(entityId) || _entitiesToBeDestroyed.Contains(entityId) || _barrelsToBeDestroyed.Contains(entityId)) {
                return;
            }

            _destroyedEntities.Add(entityId);
            
            var view = GetView(entityId);
            var viewComponent = view.MapEntityViewComponent;
            var destroyEffect = BattleSpecialEffectType.None;
            // A view without a view component gets no destroy effect.
            if (viewComponent != null) {
                destroyEffect = viewComponent.BattleDestroyEffect;
            }

            // With no effect, a precompleted handle is used, so removal does not wait on an
            // effect. Otherwise the view is removed once the effect's handle completes.
            var asyncHandle = destroyEffect != BattleSpecialEffectType.None
                ? _effectsManager.Apply((ushort) destroyEffect, (ISpecialEffectTarget) view, false)
                : Async.MakePrecompleted();

            asyncHandle.Then(() => { Remove(entityId); });
        }
        /// <summary>
        /// Entities added during the initial load, or rejected by AddEntity, play no create effect.
        /// The effect targets the view just added under this id.
        /// </summary>
        private void HandleMapEntityCreated(int entityId) {
            var entity = _battleFacade.MapEntities.Get(entityId);
            var didAdd = AddEntity(entity);
            if (didAdd && !_isLoading) {
                // play effect
                var viewComponent = entity.GetComponent<IViewComponent>();
                if (viewComponent != null && viewComponent.BattleCreateEffect != BattleSpecialEffectType.None) {
                    _effectsManager.Apply((ushort) viewComponent.BattleCreateEffect, (ISpecialEffectTarget) GetView(entityId), false);
                }
            }
        }
   }
}
