/*
 * Gives every map entity view that has a health component a pooled status widget, and returns that
 * widget to the pool when the view is removed. Initialize subscribes to the view manager's add and
 * remove events. Dispose first despawns all widgets still held, then unsubscribes. The dictionary
 * of spawned widgets, keyed by entity id, is the only state shared between the handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.MapEntities;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleMapEntityViewStatusManager : IBattleMapEntityViewStatusManager, IInitializable, IDisposable
    {
        private IMapEntityViewManager ViewManager { get; }

        private BattleMapEntityViewStatus.Pool _statusPool;
        private IClientBattleFacade _facade;
        private ICameraLookup _cameraLookup;

        private readonly ICartographyConverter _converter;

	    /// <summary>
	    /// Holds only entities that received a widget. Removing an entity without health therefore
	    /// finds nothing and does nothing.
	    /// </summary>
	    private Dictionary<int, BattleMapEntityViewStatus> _spawnedObjects = new Dictionary<int, BattleMapEntityViewStatus>();

        [Inject]
        public BattleMapEntityViewStatusManager(IMapEntityViewManager viewManager, BattleMapEntityViewStatus.Pool statusPool, IClientBattleFacade facade, 
            ICameraLookup cameraLookup, ICartographyConverter converter)
        {
            ViewManager = viewManager ?? throw new ArgumentNullException(nameof(viewManager));
            _statusPool = statusPool ?? throw new ArgumentNullException(nameof(statusPool));
            _facade = facade ?? throw new ArgumentNullException(nameof(facade));
            _cameraLookup = cameraLookup ?? throw new System.ArgumentNullException(nameof(cameraLookup));

            _converter = converter;
        }

        public void Initialize()
        {
            ViewManager.OnViewAdded += HandleMapEntityViewAdded;
            ViewManager.OnViewRemoved += HandleMapEntityViewRemoved;
        }

        public void Dispose()
        {
	        // The keys are copied to a list first because HandleMapEntityViewRemoved deletes
	        // entries, and deleting from the live key collection while enumerating it would throw.
	        foreach (var entityId in _spawnedObjects.Keys.ToList())
	        {
                HandleMapEntityViewRemoved(entityId);
	        }
            
            ViewManager.OnViewAdded -= HandleMapEntityViewAdded;
            ViewManager.OnViewRemoved -= HandleMapEntityViewRemoved;
        }

        private void HandleMapEntityViewAdded(int entityId)
        {
            var mapEntity = _facade.MapEntities.Get(entityId);

            // Entities without health get neither a widget nor a dictionary entry.
            if (!mapEntity.HasComponent<IHealthComponent>())
            {
	            return;
            }
            
            // The pool passes these four arguments to the widget's Initialize before returning it.
            var status = _statusPool.Spawn(mapEntity, _facade, _cameraLookup, _converter);

            // Add throws if the same id is added a second time before it has been removed.
            _spawnedObjects.Add(entityId, status);
        }

        private void HandleMapEntityViewRemoved(int entityId)
        {
            if (!_spawnedObjects.TryGetValue(entityId, out var viewStatus))
	        {
	            return;   
	        }
            
            // The pool calls Dispose on the widget, which hides it, before the id is dropped from
            // the dictionary.
            _statusPool.Despawn(viewStatus);
	        _spawnedObjects.Remove(entityId);
        }
    }
}
