using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest
{
    /// <summary>
    /// A pool of game objects that are instantiated such that when the GameObjects are not needed,
    /// they can be "returned" rather than destroyed. This is much faster because instantiating a prefab is slower than enabling an existing gameobject
    /// </summary>
    public class SimpleGameObjectPool<T> where T : MonoBehaviour
    {
        public Action<T> OnSpawned { get; set; }
        public Action<T> OnDespawned { get; set; }
        public List<T> ActiveEntries => _activeButtons;

        List<T> _activeButtons = new List<T>();      // Holds all currently active buttons
        Queue<T> _inactiveButtons = new Queue<T>();  // Holds all currently inactive buttons

        T _prefab;       // Prefab used to create buttons
        Transform _parent; // Parent used to create buttons from prefab
        DiContainer _container;

        public SimpleGameObjectPool(T prefab, Transform parent, DiContainer container)
        {
            _prefab = prefab;
            _parent = parent;
            _container = container;
        }

        /// <summary>
        /// Reuses the oldest despawned instance before creating one. New instances go through the
        /// DiContainer so that their injections are resolved.
        /// </summary>
        public T Spawn()
        {
            T newButton = default(T);

            if (_inactiveButtons.Count > 0)
            {
                newButton = _inactiveButtons.Dequeue();
            }
            else
            {
                newButton = _container.InstantiatePrefab(_prefab, _parent).GetComponent<T>();
            }

            _activeButtons.Add(newButton);

            newButton.gameObject.SetActive(true);
            OnSpawned?.Invoke(newButton);
            return newButton;
        }

        /// <summary>
        /// A null entry is still removed from the active list, so destroyed objects do not linger
        /// there.
        /// </summary>
        public void Despawn(T pooledObject)
        {
            // Remove disabled button to inactive list
            if (pooledObject != null)
            {
                pooledObject.gameObject.SetActive(false);
                pooledObject.transform.SetAsLastSibling();   // Order it so it appears last in this parent just in case if the listener is doing anything with it BEFORE it becomes null   
                _inactiveButtons.Enqueue(pooledObject);

                OnDespawned?.Invoke(pooledObject);
            }

            _activeButtons.Remove(pooledObject);
        }

        public void DespawnAll()
        {
            // Disable all active buttons
            for (int i = _activeButtons.Count - 1; i >= 0; i--)
            {
                Despawn(_activeButtons[i]);
            }

            // Clear active buttons
            _activeButtons.Clear();
        }
    }
}
