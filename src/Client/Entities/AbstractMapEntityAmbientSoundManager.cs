/*
 * Base class for services that manage ambient sound for each map entity view. Once the scene
 * loading waiter fires, it passes every existing view with a valid state id to the add handler.
 * Only then does it subscribe to the view manager's add and remove events, and Dispose detaches
 * them again. Subclasses supply the add and remove handling for each entity.
 */
using Fennelia.Sound;

using System;

using UnityEngine;

using Zenject;

namespace SongsOfConquest.Client.Entities
{
    public abstract class AbstractMapEntityAmbientSoundManager : IInitializable, IDisposable
    {
        protected IMapEntityViewManager ViewManager { get; }
        protected ISoundManager SoundManager { get; }
        private ISceneLoadingWaiter _loadingWaiter;

        [Inject]
        public AbstractMapEntityAmbientSoundManager(IMapEntityViewManager viewManager, ISoundManager soundManager,
            ISceneLoadingWaiter loadingWaiter)
        {
            ViewManager = viewManager ?? throw new ArgumentNullException(nameof(viewManager));
            SoundManager = soundManager ?? throw new ArgumentNullException(nameof(soundManager));
            _loadingWaiter = loadingWaiter ?? throw new ArgumentNullException(nameof(loadingWaiter));
        }

        public virtual void Initialize()
        {
            // Both the initial pass and the subscriptions wait until loading ends. The pass runs
            // before subscribing, so views that already exist go through the add handler once
            // rather than twice.
            _loadingWaiter.Wait(() =>
            {
                InitializeAllEntities();
                ViewManager.OnViewAdded += HandleMapEntityViewAdded;
                ViewManager.OnViewRemoved += HandleMapEntityViewRemoved;
            });
        }

        /// <summary>
        /// Unsubscribing is harmless if the loading callback never ran, because removing a delegate
        /// that was never added does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            ViewManager.OnViewAdded -= HandleMapEntityViewAdded;
            ViewManager.OnViewRemoved -= HandleMapEntityViewRemoved;
        }

        private void InitializeAllEntities()
        {
            foreach (var mapEntityView in ViewManager.All)
            {
                var entityId = mapEntityView.MapEntityStateId;
                // Views whose state id is -1 are skipped, so subclasses only receive other ids.
                if (entityId != -1)
                { 
                    HandleMapEntityViewAdded(entityId);
                }
            }
        }

        protected abstract void HandleMapEntityViewRemoved(int entityId);

        protected abstract void HandleMapEntityViewAdded(int entityId);
    }
}
