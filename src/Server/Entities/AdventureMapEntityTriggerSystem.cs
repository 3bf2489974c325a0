/*
 * Keeps track of the adventure map entities that carry triggers, and fires those triggers for an
 * interactor at a position. The constructor subscribes to facade events and Dispose removes them.
 * The tracked set is filled in bulk once all clients have synced adventure state, and is then kept
 * current as entities are created or destroyed. CanTrigger only asks whether any tracked entity
 * would fire. TryTrigger gathers every validation result, orders the results nearest first and
 * passes the interacting ones to the owning server component.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia;
using UnityEngine.Assertions;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server.Gamestate.Facade;

namespace SongsOfConquest.Server.Entities
{
    public class AdventureMapEntityTriggerSystem : ITriggerSystemEntry
    {
        /// <summary>
        /// Pairs one validation result with its entity and that entity's distance from the
        /// interactor, so results from many entities can be sorted together.
        /// </summary>
        struct TriggerResult
        {
            public IMapEntity mapEntity;
            public float distance;
            public MapEntityValidationResult result;
        }

        private IServerAdventureFacade _adventureFacade;
        private HashSet<IMapEntity> _triggerEntities;

        public AdventureMapEntityTriggerSystem(IServerAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;

            _triggerEntities = new HashSet<IMapEntity>();

            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete += HandleAllClientsSynced;
            _adventureFacade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete -= HandleAllClientsSynced;
            _adventureFacade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
            _adventureFacade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
        }

        private void HandleAllClientsSynced()
        {
            foreach (var mapEntity in _adventureFacade.MapEntities.All)
            {
                MaybeAddTriggerEntity(mapEntity);
            }
        }

        private void HandleMapEntityCreated(int mapEntityId)
        {
            MaybeAddTriggerEntity(mapEntityId);
        }

        private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload)
        {
            // Removal goes by id because the payload carries only the destroyed entity's id; an id
            // that was never tracked removes nothing.
            _triggerEntities.RemoveWhere(me => me.Id == payload.DestroyedMapEntityId);
        }

        private void MaybeAddTriggerEntity(int mapEntityId)
        {
            var entity = _adventureFacade.MapEntities.Get(mapEntityId);
            MaybeAddTriggerEntity(entity);
        }

        /// <summary>
        /// An entity is tracked if it has an area trigger with data, an attackable component with
        /// triggers, or a message-trigger or story-actor component. A null or empty trigger
        /// collection does not count. The branches only decide whether to add, so the first match
        /// is enough, and an instance added again by the bulk sync is stored once.
        /// </summary>
        private void MaybeAddTriggerEntity(IMapEntity entity)
        {
            if (entity.TryGetComponent(out IAreaTriggerComponent areaTrigger) &&
                areaTrigger.TriggerData?.Any() == true)
            {
                _triggerEntities.Add(entity);
            }
            else if (entity.TryGetComponent(out IAttackableComponent attackable) &&
                    attackable.Triggers?.Any() == true)
            {
                _triggerEntities.Add(entity);
            }
            else if (entity.HasComponent<IMessageTriggerComponent>() ||
                entity.HasComponent<IStoryActorComponent>())
            {
                _triggerEntities.Add(entity);
            }
        }

        /// <summary>
        /// Returns true at the first tracked entity that accepts the interactor at its distance,
        /// without collecting results or changing any state.
        /// </summary>
        public bool CanTrigger(int interactorId, Vector2Int position)
        {
            foreach (var entity in _triggerEntities)
            {
                var distance = _adventureFacade.Level.DistancePythagorean(position, entity.Position);
                if (entity.CanTrigger(interactorId, distance))
                {
                    return true;
                }
            }
            return false;
        }

        public void TryTrigger(
            int interactorId, 
            Vector2Int position, 
            Vector2Int a,
            IAbstractCommandResponseBuilder responseBuilder)
        {
            var results = new List<TriggerResult>();

            foreach (var entity in _triggerEntities)
            {
                var distance = _adventureFacade.Level.DistancePythagorean(position, entity.Position);
                // One entity can return several validation results, each naming the component that
                // would handle it, so each result becomes its own entry.
                if (entity.CanTrigger(interactorId, distance, out var validationResults))
                {
                    for (int i = 0; i < validationResults.Length; i++)
                    {
                        results.Add(new TriggerResult
                        {
                            mapEntity = entity,
                            distance = distance,
                            result = validationResults[i]
                        });
                    }
                }
            }

            // OrderBy sorts ascending and is stable, so nearer entities fire first and equal
            // distances keep their collected order. For example, with results at distances 3 and
            // 1, the one at 1 runs first, and if it is InteractAndStop the one at 3 never runs.
            foreach (var result in results.OrderBy(x => x.distance))
            {
                // Only interacting results are dispatched and other result types are skipped. The
                // handler is found by the component type named in the result, and a component that
                // is not an IServerMapEntityComponent is passed over by the null-conditional call.
                if (result.result.Result == MapEntityValidationResult.ResultType.Interact
                    || result.result.Result == MapEntityValidationResult.ResultType.InteractAndStop)
                {
                    (result.mapEntity.GetComponent(result.result.ComponentType) as IServerMapEntityComponent)?.HandleTriggerResult(interactorId, responseBuilder);

                    // InteractAndStop stops processing after it fires, while a plain Interact lets
                    // later triggers still run.
                    if (result.result.Result == MapEntityValidationResult.ResultType.InteractAndStop)
                    {
                        break;
                    }
                }
            }
        }
    }
}
