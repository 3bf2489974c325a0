using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A memory pool of UI items on game objects: a spawned item's object is active, a despawned
    /// one inactive.
    /// </summary>
    public class UIPool<T> : MemoryPool<T>, IUIPool<T>
    {
        protected override void OnCreated(T item)
        {
            SetActive(item, false);
        }

        protected override void OnSpawned(T item)
        {
            SetActive(item, true);
        }

        protected override void OnDespawned(T item)
        {
            SetActive(item, false);
        }

        private static void SetActive(T item, bool active)
        {
            if (item is Component component && component != null)
            {
                component.gameObject.SetActive(active);
            }
        }
    }
}
