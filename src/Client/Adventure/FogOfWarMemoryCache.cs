/*
 * Keeps client-side memory of destroyed map entities, of destroyed commanders with the troop
 * reference and tile at death, and of map entity ids marked as visible. Each collection is keyed
 * by id, and for destroyed records the first add for an id is kept and later adds are ignored.
 * Recording an entity as destroyed drops its visible mark, so an id is not both remembered as
 * destroyed and marked visible. Lookups return null when an id is absent.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Client.Adventure
{
    [Preserve]
    public class FogOfWarMemoryCache : IFogOfWarMemoryCache
    {
        private Dictionary<int, IMapEntity> _destroyedEntities = new();
        private HashSet<int> _visibleEntities = new();
        private Dictionary<int, DestroyedCommander> _destroyedCommanders = new();

        public IEnumerable<IMapEntity> DestroyedMapEntities => _destroyedEntities.Values;
        public IEnumerable<DestroyedCommander> DestroyedCommanders => _destroyedCommanders.Values;
        public int MarkedVisibleEntitiesCount => _visibleEntities.Count;

        public void AddDestroyedEntity(IMapEntity mapEntity)
        {
            // A destroyed entity cannot stay marked visible, so its mark is dropped even when it
            // was already recorded as destroyed.
            RemoveVisibleEntity(mapEntity.Id);

            if (!_destroyedEntities.ContainsKey(mapEntity.Id))
            {
                _destroyedEntities.Add(mapEntity.Id, mapEntity);
            }
        }

        public void RemoveDestroyedEntity(int mapEntityId)
        {
            _destroyedEntities.Remove(mapEntityId);
        }

        public IMapEntity GetDestroyedEntity(int mapEntityId)
        {
            if (!_destroyedEntities.TryGetValue(mapEntityId, out IMapEntity entity))
            {
                return null;
            }

            return entity;
        }

        public void AddDestroyedCommander(ICommanderState commander, TroopReference viewTroopReference, Vector2Int positionAtDeath)
        {
            if (!_destroyedCommanders.ContainsKey(commander.Id))
            {
                _destroyedCommanders.Add(commander.Id, new DestroyedCommander
                {
                    CommanderState = commander,
                    ViewTroopReference = viewTroopReference,
                    PositionAtDeath = positionAtDeath,
                });
            }
        }

        public void RemoveDestroyedCommander(int commanderId)
        {
            _destroyedCommanders.Remove(commanderId);
        }

        public DestroyedCommander GetDestroyedCommander(int commanderId)
        {
            if (!_destroyedCommanders.TryGetValue(commanderId, out DestroyedCommander entity))
            {
                return null;
            }

            return entity;
        }

        /// <summary>
        /// Repeated marks for one id have no effect, so MarkedVisibleEntitiesCount counts distinct
        /// ids.
        /// </summary>
        public void AddVisibleEntity(int mapEntityId)
        {
            if (!_visibleEntities.Contains(mapEntityId))
            {
                _visibleEntities.Add(mapEntityId);
            }
        }

        public void RemoveVisibleEntity(int mapEntityId)
        {
            _visibleEntities.Remove(mapEntityId);
        }

        public bool ShouldBeVisibleEntity(int mapEntityId)
        {
            return _visibleEntities.Contains(mapEntityId);
        }

        /// <summary>
        /// Plain record that holds a dead commander's state together with the troop reference and
        /// tile captured when it was destroyed.
        /// </summary>
        public class DestroyedCommander
        {
            public ICommanderState CommanderState;
            public TroopReference ViewTroopReference;
            public Vector2Int PositionAtDeath;
        }
    }
}
