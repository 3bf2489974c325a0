/*
 * Keeps the views and fog actors of adventure map entities in step with the facade's command
 * events. Initialize subscribes to the create, enable, disable and destroy events, then builds a
 * fog actor for each enabled entity that has a view, plus one for each entity the fog-of-war
 * memory cache remembers as destroyed, and registers atmosphere components with Atmosphere. Each
 * fog actor gets a factory callback that creates its view on demand through the base class's Add,
 * and DestroyView as its removal callback. Disabling or destroying an entity flags its actor and
 * records it in the memory cache, and removes the view at once only when the actor is in full fog.
 * DestroyView plays the view's destroy effect, then disposes the actor, raises OnFogActorRemoved
 * and removes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using Fennelia.Sound;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Entities.Adventure
{
    /// <summary>
    /// Creates and destroys the map entity views and their fog actors as map entities are created, enabled, disabled or destroyed.
    /// </summary>
    public class AdventureMapEntityViewManager : MapEntityViewManager, IAdventureMapEntityViewManager
    {
        /// <summary>
        /// Raised with the entity id when AddEntity creates a fog actor from a create or enable
        /// event; the bulk rebuild in CreateMapEntityViews does not raise it.
        /// </summary>
        public Action<int> OnFogActorAdded { get; set; }
        /// <summary>
        /// Raised with the entity id inside DestroyView's continuation, after the destroy effect
        /// has finished and the fog actor has been disposed and dropped.
        /// </summary>
        public Action<int> OnFogActorRemoved { get; set; }

        /// <summary>
        /// Raised once at the end of CreateMapEntityViews, because the rebuild does not raise
        /// OnFogActorAdded for each actor; listeners can read the new set through GetFogActors.
        /// </summary>
        public Action OnAllFogActorsReinitialized { get; set; }

        private IClientAdventureFacade _adventureFacade;
        private ISoundManager _soundManager;
        private ISpecialEffectsManager _effectsManager;
        private readonly ICartographyConverter _converter;
        private readonly ILog _log;
        private readonly IFogOfWarMemoryCache _fogOfWarMemoryCache;

        /// <summary>
        /// One fog actor per map entity id, covering both live entities and destroyed ones restored
        /// from the memory cache; AddEntity logs a warning rather than replacing an existing entry.
        /// </summary>
        private Dictionary<int, IFogActor> _fogActors = new Dictionary<int, IFogActor>();
        /// <summary>
        /// Keyed by entity id, so a disable, a destroy or Dispose can hand the same component back
        /// to Atmosphere.RemoveNode.
        /// </summary>
        private Dictionary<int, IAtmosphereComponent>
            _registeredAtmosphereComponents = new Dictionary<int, IAtmosphereComponent>();

        public AdventureMapEntityViewManager(IClientAdventureFacade adventureFacade, ISoundManager soundManager,
                                             ISpecialEffectsManager effectsManager, IMapEntityViewFactory viewFactory,
                                             ICartographyConverter converter, ILog log,
                                             IFogOfWarMemoryCache fogOfWarMemoryCache) : base(viewFactory)
        {
            _adventureFacade = adventureFacade;
            _soundManager = soundManager;
            _effectsManager = effectsManager;
            _converter = converter;
            _log = log;
            _fogOfWarMemoryCache = fogOfWarMemoryCache;
        }

        /// <summary>
        /// Enable events reuse the creation handler, so a re-enabled entity gets a fog actor and
        /// its atmosphere registration back, the same as a new one.
        /// </summary>
        public override void Initialize()
        {
            // Event handling subscription
            _adventureFacade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
            _adventureFacade.Commands.OnMapEntityEnabled += HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDisabled += HandleMapEntityDisabled;

            // Creating views at startup
            CreateMapEntityViews();

            // Registering atmospheres
            foreach (IMapEntity entity in _adventureFacade.MapEntities.All.Where(e => e.IsEnabled))
            {
                // Only enabled entities register, which matches CreateMapEntityViews skipping
                // disabled ones.
                AddRegisteredAtmosphere(entity);
            }
        }

        public override void Dispose()
        {
            _adventureFacade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
            _adventureFacade.Commands.OnMapEntityEnabled -= HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDisabled -= HandleMapEntityDisabled;

            // Unregistering atmospheres
            foreach (int entityId in _registeredAtmosphereComponents.Keys.ToArray())
            {
                // The keys are copied with ToArray because this call removes entries from the
                // dictionary being iterated, and changing it during a direct foreach would throw.
                RemoveRegisteredAtmosphereComponent(entityId);
            }

            ClearAllFogActors();

            base.Dispose();
        }

        /// <summary>
        /// Returns null when the id has no fog actor, since TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public IFogActor GetFogActor(int entityId)
        {
            _fogActors.TryGetValue(entityId, out IFogActor fogActor);
            return fogActor;
        }

        /// <summary>
        /// Disposes each actor and empties the map without raising OnFogActorRemoved for any of
        /// them.
        /// </summary>
        private void ClearAllFogActors()
        {
            foreach (KeyValuePair<int, IFogActor> pair in _fogActors)
            {
                ((MapEntityFogActor)pair.Value).Dispose();
            }

            _fogActors.Clear();
        }

        /// <summary>
        /// Rebuilds from scratch: clearing fog actors and base views first keeps a repeated call
        /// from running into AddEntity's duplicate-id warning.
        /// </summary>
        private void CreateMapEntityViews()
        {
            ClearAllFogActors();
            Clear();

            // Create map entity fog actors for all existing map entities
            IEnumerable<IMapEntity> allMapEntities = _adventureFacade.MapEntities.All;

            int createdCount = 0;
            int disabledCount = 0;

            // The cache counts as empty only when it holds neither destroyed entities nor entities
            // marked visible. Only then does explored terrain decide visibility, so any remembered
            // state takes precedence.
            bool isMemoryCacheEmpty = !_fogOfWarMemoryCache.DestroyedMapEntities.Any()
                                      && _fogOfWarMemoryCache.MarkedVisibleEntitiesCount == 0;
            ITeamState localTeam = _adventureFacade.Teams.LocalTeamInControl;
            foreach (IMapEntity entity in allMapEntities)
            {
                if (!entity.IsEnabled)
                {
                    disabledCount++;
                    continue;
                }

                createdCount++;

                // No per-actor callback here; listeners hear about the whole rebuild through
                // OnAllFogActorsReinitialized.
                AddEntity(entity, false, false);

                bool isVisible = _fogOfWarMemoryCache.ShouldBeVisibleEntity(entity.Id);

                // Example: with an empty cache, an unmarked entity on a tile the local team has
                // explored becomes visible. Once the cache holds any entry, the same entity stays
                // hidden. Without a local team it also stays hidden.
                if (!isVisible && isMemoryCacheEmpty)
                {
                    isVisible = localTeam != null && _adventureFacade.Level.GetIsPointExplored(localTeam.Id, entity.Position);
                }

                // The cast and null check are needed because AddEntity skips entities without a
                // view component or not visible in game, so the actor may not exist.
                if (isVisible)
                {
                    (GetFogActor(entity.Id) as MapEntityFogActor)?.HandleIsVisible();
                }
            }

            _log.Info(
                $"{nameof(AdventureMapEntityViewManager)} created {createdCount} ({disabledCount} were disabled) of {_adventureFacade.MapEntities.All.Count()} fog actors");

            // Create map entity fog actors for destroyed map entities from the fog of war cache
            createdCount = 0;
            // A snapshot of the remembered destroyed entities; its Length feeds the log line
            // below.
            IMapEntity[] destroyedMapEntities = _fogOfWarMemoryCache.DestroyedMapEntities.ToArray();
            foreach (IMapEntity destroyedEntity in destroyedMapEntities)
            {
                // The true flag keeps the entity in the cache's destroyed list, so the memory
                // survives until DestroyView clears it.
                AddEntity(destroyedEntity, false, true);
                if ((GetFogActor(destroyedEntity.Id) is MapEntityFogActor fogActor))
                {
                    createdCount++;
                    // The remembered entity is shown as last seen but flagged, so it is treated as
                    // already gone.
                    fogActor.HandleIsVisible();
                    fogActor.IsFlaggedForDestruction = true;
                }
            }

            _log.Info(
                $"{nameof(AdventureMapEntityViewManager)} created {createdCount} of {destroyedMapEntities.Length} PREVIOUSLY DESTROYED fog actors");

            OnAllFogActorsReinitialized.SafeInvoke();
        }

        /// <summary>
        /// Creates a fog actor only for entities that have an IViewComponent and pass
        /// IsVisibleInGame. A null entity, such as a failed lookup in HandleMapEntityCreated, is
        /// ignored.
        /// </summary>
        private void AddEntity(IMapEntity mapEntity, bool invokeCallback, bool isCreatedFromFogCache)
        {
            if (mapEntity == null)
            {
                return;
            }

            // Entities hidden in game still qualify when they carry an ICameraFocusPointComponent.
            bool IsVisibleInGame()
            {
                bool isVisible = mapEntity.IsVisibleInGame;

                if (!isVisible)
                {
                    isVisible = mapEntity.HasComponent<ICameraFocusPointComponent>();
                }
                return isVisible;
            }

            if (mapEntity.HasComponent<IViewComponent>() && IsVisibleInGame())
            {
                if (!isCreatedFromFogCache)
                {
                    // A live entity that gets an actor is no longer destroyed, so its stale record
                    // is dropped. This is skipped for cache entries, where it would erase the
                    // memory being restored.
                    _fogOfWarMemoryCache.RemoveDestroyedEntity(mapEntity.Id);
                }

                if (!_fogActors.ContainsKey(mapEntity.Id))
                {
                    MapEntityFogActor fogActor = CreateFogActor(mapEntity);

                    _fogActors.Add(mapEntity.Id, fogActor);

                    if (invokeCallback)
                    {
                        OnFogActorAdded.SafeInvoke(mapEntity.Id);
                    }
                }
                else
                {
                    // On a duplicate id the existing actor is kept and only this warning is
                    // logged.
                    _log.Warning(
                        $"Failed to create fog actor for map entity:{mapEntity.NameKey}. at position:{mapEntity.Position}. A fog actor with the id:{mapEntity.Id} already exists!", 0);
                }
            }
        }

        /// <summary>
        /// The lambda is the actor's view factory. It reuses an existing view when there is one,
        /// otherwise it adds one at the entity's tile. The entity is marked visible in the memory
        /// cache only while it still exists in the facade, so remembered destroyed entities are not
        /// marked visible again.
        /// </summary>
        private MapEntityFogActor CreateFogActor(IMapEntity mapEntity)
        {
            return new MapEntityFogActor(mapEntity, _adventureFacade, _converter, _soundManager,
                                         entity =>
                                         {
                                             if (HasView(entity.Id))
                                             {
                                                 _log.Info(
                                                 $"MapEntity {mapEntity.Id} ({(AdventureMapEntities)mapEntity.BlueprintId}) already has a view",
                                                 0);
                                                 return GetView(entity.Id);
                                             }

                                             if (_adventureFacade.MapEntities.Exists(entity.Id))
                                             {
                                                 _fogOfWarMemoryCache.AddVisibleEntity(mapEntity.Id);
                                             }

                                             return Add(mapEntity.Id, mapEntity.BlueprintId,
                                                        new Vector2Int(mapEntity.Position.x,
                                                                       mapEntity.Position.y));
                                         },
                                         DestroyView);
        }

        /// <summary>
        /// Disabling and destroying are handled the same way: flag without forcing, then unregister
        /// the atmosphere.
        /// </summary>
        private void HandleMapEntityDisabled(int entityId)
        {
            FlagViewForDestruction(entityId, false);

            // Unregistering atmosphere
            RemoveRegisteredAtmosphereComponent(entityId);
        }

        private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload)
        {
            FlagViewForDestruction(payload.DestroyedMapEntityId, false);

            // Unregistering atmosphere
            RemoveRegisteredAtmosphereComponent(payload.DestroyedMapEntityId);
        }

        private void HandleMapEntityCreated(int entityId)
        {
            IMapEntity mapEntity = _adventureFacade.MapEntities.Get(entityId);
            AddEntity(mapEntity, true, false);

            // Registering atmosphere
            AddRegisteredAtmosphere(mapEntity);
        }

        /// <summary>
        /// Both callers here pass false for forceDestroy, so the view is removed at once only if it
        /// exists and its actor is in FullFog. Example: an entity destroyed under full fog loses
        /// its view now. One destroyed in sight keeps its view, with the actor flagged.
        /// </summary>
        private void FlagViewForDestruction(int entityId, bool forceDestroy)
        {
            bool destroyIfNoFogActor = forceDestroy;

            _fogActors.TryGetValue(entityId, out IFogActor fogActor);

            if (HasView(entityId) && fogActor != null && fogActor.Status == FogAffectableStatus.FullFog)
            {
                destroyIfNoFogActor = true;
            }

            // Every MapEntityFogActor is recorded as destroyed and flagged, even when DestroyView
            // runs next; DestroyView then drops that record again.
            if ((fogActor as MapEntityFogActor) is MapEntityFogActor mapEntityFogActor)
            {
                _fogOfWarMemoryCache.AddDestroyedEntity(mapEntityFogActor.Entity);
                mapEntityFogActor.IsFlaggedForDestruction = true;
            }

            if (destroyIfNoFogActor)
            {
                DestroyView(entityId);
            }
        }

        private void DestroyView(IMapEntity mapEntity)
        {
            DestroyView(mapEntity.Id);
        }

        /// <summary>
        /// Clears both memory-cache records first. It then plays the view's destroy effect if the
        /// view and its component define one. A precompleted task stands in when there is nothing
        /// to play, so every path shares the same continuation.
        /// </summary>
        private void DestroyView(int entityId)
        {
            _fogOfWarMemoryCache.RemoveDestroyedEntity(entityId);
            _fogOfWarMemoryCache.RemoveVisibleEntity(entityId);

            Fennelia.Utilities.Async destroyEffectsTask;

            if (TryGetView(entityId, out IMapEntityView mapEntityView))
            {
                // Play a destroy effect first and then destroy the map entity view.
                IViewComponent viewComponent = mapEntityView.MapEntityViewComponent;
                AdventureSpecialEffectType destroyEffect = AdventureSpecialEffectType.NoEffect;
                if (viewComponent != null)
                {
                    destroyEffect = viewComponent.AdventureDestroyEffect;
                }

                destroyEffectsTask = (destroyEffect != AdventureSpecialEffectType.NoEffect) 
                                         ? _effectsManager.Apply((ushort)destroyEffect, mapEntityView, false) 
                                         : Fennelia.Utilities.Async.MakePrecompleted();
            }
            else
            {
                destroyEffectsTask = Fennelia.Utilities.Async.MakePrecompleted();
            }

            // The actor may be absent, for example when AddEntity skipped the entity, so the check
            // guards the cast and the callback, while Remove still runs for the view.
            destroyEffectsTask.Then(() =>
            {
                if (_fogActors.ContainsKey(entityId))
                {
                    ((MapEntityFogActor)_fogActors[entityId]).Dispose();
                    _fogActors.Remove(entityId);

                    OnFogActorRemoved.SafeInvoke(entityId);
                }

                Remove(entityId);
            });
        }

        /// <summary>
        /// Entities without an IAtmosphereComponent are not registered.
        /// </summary>
        private void AddRegisteredAtmosphere(IMapEntity state)
        {
            if (state.TryGetComponent(out IAtmosphereComponent atmosphere))
            {
                Atmosphere.AddNode(atmosphere);
                _registeredAtmosphereComponents.Add(state.Id, atmosphere);
            }
        }

        /// <summary>
        /// Does nothing for ids that were never registered, so disabling or destroying plain
        /// entities only costs a lookup.
        /// </summary>
        private void RemoveRegisteredAtmosphereComponent(int mapEntityId)
        {
            if (_registeredAtmosphereComponents.TryGetValue(mapEntityId, out IAtmosphereComponent atmosphere))
            {
                Atmosphere.RemoveNode(atmosphere);
                _registeredAtmosphereComponents.Remove(mapEntityId);
            }
        }

        /// <summary>
        /// Returns the dictionary's live value collection, so it reflects later additions and
        /// removals.
        /// </summary>
        public IEnumerable<IFogActor> GetFogActors()
        {
            return _fogActors.Values;
        }
    }
}
