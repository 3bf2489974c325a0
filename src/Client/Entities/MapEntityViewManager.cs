/*
 * Base for classes that own map entity views, keyed by entity id. Add builds a view through the
 * injected factory and stores it; Remove recycles the view and drops it. Each raises OnViewAdded
 * or OnViewRemoved in turn. Dispose clears every view and releases the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Entities {
    public abstract class MapEntityViewManager : IMapEntityViewManager, IInitializable, IDisposable {
        public Action<int> OnViewAdded { get; set; }
        public Action<int> OnViewRemoved { get; set; }
        
        private IMapEntityViewFactory _factory;

        public Dictionary<int, IMapEntityView> SpawnedEntities {
            get => _spawnedEntities;
            set => _spawnedEntities = value;
        }
        
        private Dictionary<int, IMapEntityView> _spawnedEntities = new Dictionary<int, IMapEntityView>();

        [Inject]
        public MapEntityViewManager(IMapEntityViewFactory factory) {
            this._factory = factory;
        }

        public IMapEntityView[] All => _spawnedEntities.Values.ToArray();
        public int Count => _spawnedEntities.Count;

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so each entity id can hold only one view at a
        /// time.
        /// </summary>
        public virtual IMapEntityView Add(int entityId, ushort blueprintId, Vector2Int point) {
            var view = _factory.Create(entityId, blueprintId, point);
            _spawnedEntities.Add(entityId, view);
            OnViewAdded.SafeInvoke(entityId);
            return view;
        }

        public void Remove(int entityId) {
            Remove(entityId, false);
        }

        /// <summary>
        /// Unknown ids are ignored. For a known id, the view is recycled before the id leaves the
        /// dictionary and listeners are told.
        /// </summary>
        protected virtual void Remove(int entityId, bool instant) {
            if (_spawnedEntities.TryGetValue(entityId, out var entity)) {
                entity.Recycle();
                _spawnedEntities.Remove(entityId);
                OnViewRemoved.SafeInvoke(entityId);
            }
        }

        /// <summary>
        /// Keys are copied to a list first, because Remove changes the dictionary during the loop.
        /// </summary>
        public void Clear() {
            var ids = this._spawnedEntities.Keys.ToList();
            for (int i = 0; i < ids.Count; i++) {
                Remove(ids[i], true);
            }

            _spawnedEntities.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id without a view; HasView or TryGetView avoids this.
        /// </summary>
        public IMapEntityView GetView(int entityId) {
            return _spawnedEntities[entityId];
        }

        public bool HasView(int entityId) {
            return _spawnedEntities.ContainsKey(entityId);
        }

        public bool TryGetView(int entityId, out IMapEntityView view) {
            return _spawnedEntities.TryGetValue(entityId, out view);
        }

        public virtual void Initialize() { }

        /// <summary>
        /// After this the factory is null, so any later Add throws a NullReferenceException.
        /// </summary>
        public virtual void Dispose() {
            Clear();
            _factory = null;
        }
    }
}
