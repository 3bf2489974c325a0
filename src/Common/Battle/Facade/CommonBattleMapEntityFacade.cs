/*
 * Manages the battle's map entities and keeps several stores in step. These are the battle state's
 * entity state list, the entity manager, every per-team map entity cache and dynamic id cache, and
 * a local dictionary of claimable components. Adding writes to the manager and the list, and only
 * enabled entities go into the map entity caches. Removing and disabling clear the caches, and
 * enabling puts the entity back in. Position lookups go through a team's map entity cache, while
 * team ownership comes from each entity's claimable component. RebuildEntities refills the manager
 * from the state list whenever those two have diverged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class CommonBattleMapEntityFacade : ICommonBattleMapEntityFacade, IMapEntityLookup
    {
        /// <summary>
        /// The state list here is what GetState, RemoveState and RebuildEntities read, so it must
        /// hold exactly one entry per live entity id.
        /// </summary>
        protected IBattleState _battleState;
        private ICommonMapEntityManager _entityManager;
        private ICacheManager _cacheManager;
        private IMapEntityManifestRetriever _detailsRetriever;
        private IBacteriaLookup _bacteriaLookup;

        //cache for claimable components
        private Dictionary<int, IBattleClaimableComponent> _claimableComponentCache = new();

        public CommonBattleMapEntityFacade(IBattleState battleState,
            ICommonMapEntityManager entityManager,
            ICacheManager cacheManager,
            IMapEntityManifestRetriever detailsRetriever, 
            IBacteriaLookup bacteriaLookup)
        {
            _battleState = battleState;
            _entityManager = entityManager;
            _cacheManager = cacheManager;
            _detailsRetriever = detailsRetriever;
            _bacteriaLookup = bacteriaLookup;
        }

        /// <summary>
        /// All returns every managed entity, enabled or not, while AllStates copies the state list
        /// into a new array.
        /// </summary>
        public IEnumerable<IMapEntity> All => _entityManager.GetAll();
        public IMapEntityState[] AllStates => _battleState.MapEntityStates.ToArray();

        /// <summary>
        /// A duplicate id is logged and ignored, leaving every store unchanged.
        /// </summary>
        public virtual void AddState(IMapEntityState state)
        {
            if (Exists(state.Id))
            {
                var existing = Get(state.Id);
                Debug.LogError($"Tried to add battle map entity state duplicate. New duplicate entity: Id {state.Id}, BlueprintId {state.BlueprintId}, Position {state.Position}, IsEnabled {state.IsEnabled}, IsVisible {state.IsVisibleInGame}. Existing entity: BlueprintId {existing.BlueprintId}, Position {state.Position}, IsEnabled {existing.IsEnabled}, IsVisible {existing.IsVisibleInGame}");
                return;
            }

            // The manager is updated first so that Get below can find the new entity when filling
            // the caches.
            _entityManager.Add(state);
            _battleState.MapEntityStates.Add(state);

            // Disabled states are stored but stay out of the map entity caches until EnableState
            // adds them.
            if (state.IsEnabled)
            {
                var mapEntity = Get(state.Id);
                if (mapEntity != null)
                {
                    foreach (IBattleMapEntityCache mapEntityCache in _cacheManager.AllMapEntityCaches)
                    {
                        mapEntityCache.AddMapEntity(mapEntity);
                    }
                }
                else
                {
                    // If the manager has no entity for the id just added, the state stays in the
                    // list and manager but is left out of the caches.
                    Debug.LogError($"No Map Entity was found with id {state.Id}! This is probably a race " +
                                   $"condition and should be investigated.");
                }
            }
        }

        /// <summary>
        /// An unknown id throws. A known id is removed from the manager, the state list, every map
        /// entity cache, every dynamic id cache and the claimable cache.
        /// </summary>
        public virtual void RemoveState(int entityId)
        {
            if (!Exists(entityId))
            {
                throw new ArgumentException("Trying to remove a map entity that does not exist. State.Id = " + entityId);
            }
            
            _entityManager.Remove(entityId);
            // GetState reads the state list rather than the manager, so it still finds the state
            // after the manager removal above.
            _battleState.MapEntityStates.Remove(GetState(entityId));

            foreach (IBattleMapEntityCache mapEntityCache in _cacheManager.AllMapEntityCaches)
            {
                mapEntityCache.RemoveMapEntity(entityId);
            }
            
            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Remove(entityId);
            }

            _claimableComponentCache.Remove(entityId);
        }

        /// <summary>
        /// Enabling only updates the flag and the map entity caches; dynamic id caches are not
        /// touched here.
        /// </summary>
        public void EnableState(int entityId)
        {
            if (!Exists(entityId))
            {
                throw new ArgumentException("Cannot enable a map entity that does not exist! " + entityId);
            }

            var state = GetState(entityId);
            state.IsEnabled = true;
            
            foreach (IBattleMapEntityCache mapEntityCache in _cacheManager.AllMapEntityCaches)
            {
                mapEntityCache.AddMapEntity(Get(state.Id));
            }
        }

        /// <summary>
        /// Clears the same caches as RemoveState but keeps the entity in the manager and state
        /// list, so EnableState can bring it back.
        /// </summary>
        public void DisableState(int entityId)
        {
            if (!Exists(entityId))
            {
                throw new ArgumentException("Cannot disable a map entity that does not exist!" + entityId);
            }

            var state = GetState(entityId);
            state.IsEnabled = false;
            
            foreach (var mapEntityCache in _cacheManager.AllMapEntityCaches)
            {
                mapEntityCache.RemoveMapEntity(entityId);
            }
            
            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Remove(entityId);
            }
        }

        /// <summary>
        /// Existence is judged by the entity manager, not by the state list.
        /// </summary>
        public bool Exists(int entityId)
        {
            return _entityManager.Exists(entityId);
        }

        public bool ExistsAt(int teamId, Vector2Int point)
        {
            // GetIdAt returns -1 when that team's cache has no entity at the point, so the result
            // can differ between teams.
            return _cacheManager.GetMapEntityCache(teamId).GetIdAt(point) != - 1;
        }

        public bool IsInteractionPoint(int teamId, Vector2Int position)
        {
            return _cacheManager.GetMapEntityCache(teamId).IsInteractionPoint(position);
        }

        public IMapEntity Get(int entityId)
        {
            return _entityManager.Get(entityId);
        }

        /// <summary>
        /// The manager and claimable cache are cleared and refilled in state-list order; the
        /// per-team caches are not rebuilt here.
        /// </summary>
        public void RebuildEntities()
        {
            _entityManager.Clear();
            _claimableComponentCache.Clear();
            var states = _battleState.MapEntityStates;
            for(var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                _entityManager.Add(state);
                // Each id is added after its entity, so the lookup finds it and reads the
                // component, which may be null. A repeated id in the list makes Dictionary.Add
                // throw.
                _claimableComponentCache.Add(state.Id, GetBattleClaimableComponent(state.Id));
            }
        }

        public IMapEntity GetAt(int teamId, Vector2Int point)
        {
            // The id comes from the team's cache, so entities absent from that cache are not found
            // by position.
            var id = _cacheManager.GetMapEntityCache(teamId)
                .GetIdAt(point);

            return Get(id);
        }

        public IEnumerable<(BacteriaReference reference, BacteriaTypes bacteriaTypes, BacteriaInformation information)> GetDangerousAuraMapEntityEffects(Vector2Int point)
        {
            // Only the first state at the point is checked, and disabled states are included.
            var entity = _battleState.MapEntityStates
                .FirstOrDefault(mes =>
                    mes.Position == point);

            if (entity == null || entity.Bacterias.Count == 0)
            {
                return Enumerable.Empty<(BacteriaReference reference, BacteriaTypes bacteriaTypes, BacteriaInformation information)>();
            }

            var results = new List<(BacteriaReference reference, BacteriaTypes bacteriaTypes, BacteriaInformation information)>();

            foreach (var reference in entity.Bacterias)
            {
                var information = _bacteriaLookup.GetInformation(reference.BacteriaType);

                // Only aura bacteria are kept, judged by the bacteria the aura adds. For example,
                // an aura that adds a Damage bacteria gives one tuple of the aura's reference, the
                // added type and the added information.
                if (information.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.Aura)
                    continue;

                var addedInformation = _bacteriaLookup.GetInformation(information.AuraSettings.BacteriaToAdd.BacteriaType);

                if (addedInformation.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.Damage &&
                    addedInformation.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.KillAmount)
                {
                    continue;
                }

                results.Add((reference, information.AuraSettings.BacteriaToAdd.BacteriaType, addedInformation));
            }

            return results;
        }

        /// <summary>
        /// This method, unlike GetAllOfType and GetAllOwnedEntities, includes disabled entities.
        /// </summary>
        public IMapEntity[] GetAllWithinCategory(MapEntityCategory category)
        {
            return _entityManager.GetAll().Where(x => x.Category == category).ToArray();
        }

        private IMapEntityState GetState(int entityId)
        {
            // Single throws if no state, or more than one state, has the id.
            return _battleState.MapEntityStates.Single(x => x.Id == entityId);
        }

        public IMapEntity[] GetAllOfType(ushort blueprintId)
        {
            return _entityManager.GetAll().Where(x => x.IsEnabled && x.BlueprintId == blueprintId).ToArray();
        }

        public IMapEntityBlueprint GetBlueprint(BattleMapEntities entity)
        {
            return _detailsRetriever
                .GetBattleBlueprint(entity);
        }

        public BattleMapEntityDetails GetDetailsFromId(int entityId)
        {
            var entity = this.Get(entityId);
            // An entity without bacteria falls back to caster information at scaling level 1;
            // otherwise the first bacteria's caster information is used.
            var casterInformation = entity.Bacterias.Count == 0 ? new BacteriaCasterInformation{ScalingLevel = 1} : entity.Bacterias.First().CasterInformation;

            return GetDetailsFromBlueprint((BattleMapEntities)entity.BlueprintId, casterInformation);
        }

        public BattleMapEntityDetails GetDetailsFromBlueprint(BattleMapEntities blueprintId, BacteriaCasterInformation casterInformation)
        {
            return _detailsRetriever.GetBattleDetailsFromBlueprint(blueprintId, casterInformation);
        }

        public IMapEntity[] GetAllOwnedEntities(int teamId)
        {
            // Entities without a claimable component report -1, so they match only a team id of
            // -1.
            return _entityManager.GetAll().Where(x => 
                x.IsEnabled && GetOwningTeamId(x.Id) == teamId).ToArray();
        }

        public int GetOwningTeamId(int entityId)
        {
            var claimableComponent = GetBattleClaimableComponent(entityId);
            // -1 is returned both for unknown ids and for entities with no claimable component.
            return claimableComponent?.ClaimedTeamId ?? -1;
        }

        private IBattleClaimableComponent GetBattleClaimableComponent(int entityId)
        {
            if (!Exists(entityId))
                return null;

            // A cached entry, even a null one stored by RebuildEntities, is returned as it is. A
            // miss reads the component from the entity without storing it, so entities added after
            // the last rebuild are looked up on every call.
            if (!_claimableComponentCache.TryGetValue(entityId, out var claimableComponent))
            {
                claimableComponent = Get(entityId).GetComponent<IBattleClaimableComponent>();
            }
            return claimableComponent;
        }
    }
}
