/*
 * A list view that edits a non-generic IList.
 */
using System;
using System.Collections;
namespace SongsOfConquest.Client.UI
{
    public interface IUIListView : IUITransform
    {
        public bool Interactable { get; set; }
        Action OnValueUpdated { get; set; }
        /// <summary>
        /// Takes the list, its name and tooltip, flags for adding, removing and moving entries, a
        /// maximum entry count, and callbacks that draw an entry, react to its deletion and supply
        /// its name.
        /// </summary>
        void SetList(IList listToDraw, string listName, string listTooltip, bool canAddEntries, bool canRemoveEntries, bool canMoveEntries, int maxEntries, Action<UITransform, UIListViewEntry> onDrawCallback, Action<UIListViewEntry> onEntryDeletedCallback, Func<UIListViewEntry, string> getEntryName, bool isExpanded);
    }
}
