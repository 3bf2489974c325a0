/*
 * A Zenject memory pool of IUIButton that also keeps three lists: every created button, the
 * spawned buttons and the idle buttons. The create, spawn and despawn hooks set each item's Active
 * flag and move the item between the active and inactive lists.
 */
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIButtonPool : MemoryPool<IUIButton>, IUIButtonPool
    {
        private List<IUIButton> _allItems = new List<IUIButton>();
        private List<IUIButton> _activeItems = new List<IUIButton>();
        private List<IUIButton> _inactiveItems = new List<IUIButton>();

        public IList<IUIButton> AllItems => _allItems;
        public IList<IUIButton> ActiveItems => _activeItems;
        public IList<IUIButton> InActivectiveItems => _inactiveItems;

        protected override void OnCreated(IUIButton item)
        {
            item.Active = false;
            // These hooks only ever add to this list.
            _allItems.Add(item);
            _inactiveItems.Add(item);
        }

        protected override void OnSpawned(IUIButton item)
        {
            item.Active = true;
            _activeItems.Add(item);
            _inactiveItems.Remove(item);
        }

        protected override void OnDespawned(IUIButton item)
        {
            item.Active = false;
            _activeItems.Remove(item);
            _inactiveItems.Add(item);
        }
    }
}
