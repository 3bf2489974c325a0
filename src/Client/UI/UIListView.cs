/*
 * A collapsible editor for any generic IList that draws each element through a pooled
 * UIListViewEntry. It supports adding, deleting, reordering, and copy and paste through the
 * clipboard utility. SetList binds the list and its callbacks. From then on, entry events change
 * _listToDraw in place, keep each entry's Index equal to its position, raise OnValueUpdated, and
 * call Refresh. The pool is created in the injected Initialize, so SetList may only be called
 * after injection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Serialized references to the scene objects the list view drives.
    /// </summary>
    [Serializable]
    public class UIListViewSettings
    {
        public UITextMesh InformationText;
        public UITransform ContentParent;
        public UITransform PooledEntriesParent;
        public UIListViewEntry EntryPrefab;
        public UIButton AddButton;

        public UIButton ExpandButton;
        public UIImage ExpandedImage;
        public UIImage NotExpandedImage;

        [Header("Copy to/from clipboard settings")]
        public UIButton CopyToClipboardButton;
        public UIButton PasteFromClipboardButton;
    }

    public class UIListView : UITransform, IUIListView
    {
        public Action OnValueUpdated
        {
            get;
            set;
        }
        [SerializeField]
        private UIListViewSettings _settings;
        [SerializeField]
        private bool _isInteractable = true;

        [Inject] private DiContainer _container;
        [Inject] private IInputManager _inputManager;
        [Inject] private IClipboardUtility _clipboardUtility;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private ISystemPopups _systemPopups;

        /// <summary>
        /// The list that is edited in place. Every change made here is visible to the caller that
        /// passed it to SetList.
        /// </summary>
        private IList _listToDraw;
        private SimpleGameObjectPool<UIListViewEntry> _itemPool;
        private Type _itemType;
        private string _listName;
        private string _listTooltip;
        private bool _canAddEntries;
        private bool _canRemoveEntries;
        private bool _canMoveEntries;
        private bool _isExpanded;
        /// <summary>
        /// A negative value means unlimited for adding. EvaluateClipboardButtons applies the cap
        /// only when it is above zero.
        /// </summary>
        private int _maxEntries;
        private Action<UITransform, UIListViewEntry> _onDrawCallback;
        private Func<UIListViewEntry, string> _getEntryNameCallback;
        private Action<UIListViewEntry> _onEntryDeletedCallback;

        private void OnEnable()
        {
            _settings.AddButton.OnClicked += HandleAddButtonClicked;
            _settings.ExpandButton.OnClicked += HandleExpandClicked;
            _settings.CopyToClipboardButton.OnClicked += HandleCopyToClipboardButton;
            _settings.PasteFromClipboardButton.OnClicked += HandlePasteFromClipboardButton;
            _clipboardUtility.OnClipboardChanged += HandleClipboardChanged;
        }

        private void OnDisable()
        {
            _settings.AddButton.OnClicked -= HandleAddButtonClicked;
            _settings.ExpandButton.OnClicked -= HandleExpandClicked;
            _settings.CopyToClipboardButton.OnClicked -= HandleCopyToClipboardButton;
            _settings.PasteFromClipboardButton.OnClicked -= HandlePasteFromClipboardButton;
            _clipboardUtility.OnClipboardChanged -= HandleClipboardChanged;
        }

        /// <summary>
        /// listToDraw must be a constructed generic type such as List&lt;T&gt;, because First
        /// throws when there are no generic arguments. All previous entries are despawned before
        /// the new list is drawn, and the despawn clears their handlers.
        /// </summary>
        public void SetList(
            IList listToDraw,
            string listName,
            string listTooltip,
            bool canAddEntries,
            bool canRemoveEntries,
            bool canMoveEntries,
            int maxEntries,
            Action<UITransform, UIListViewEntry> onDrawCallback,
            Action<UIListViewEntry> onEntryDeletedCallback,
            Func<UIListViewEntry, string> getEntryName,
            bool isExpanded)
        {
            _listToDraw = listToDraw;
            _itemType = listToDraw.GetType().GetGenericArguments().First();
            _listName = listName;
            _listTooltip = listTooltip;
            _canAddEntries = canAddEntries;
            _canRemoveEntries = canRemoveEntries;
            _canMoveEntries = canMoveEntries;
            _maxEntries = maxEntries;
            _onDrawCallback = onDrawCallback;
            _getEntryNameCallback = getEntryName;
            _onEntryDeletedCallback = onEntryDeletedCallback;

            _itemPool.DespawnAll();
            for (int i = 0; i < _listToDraw.Count; ++i)
            {
                object item = _listToDraw[i];
                SpawnObject(item, i);
            }
            Refresh();
            SetExpanded(isExpanded);
            EvaluateClipboardButtons();

            _settings.CopyToClipboardButton.Tooltip.Text = _localizationHandler.GetText("Common/CopyToClipboardButton/Tooltip");
            _settings.PasteFromClipboardButton.Tooltip.Text = _localizationHandler.GetText("Common/PasteFromClipboardButton/Tooltip");
        }

        /// <summary>
        /// Example: with adding allowed and a maximum of 3, a count of 2 gives true and a count of
        /// 3 gives false. A maximum of 0 never allows adding, and a null list yields false through
        /// the lifted comparison.
        /// </summary>
        private bool GetCanAddMoreItems()
        {
            if (_canAddEntries == false)
            {
                return false;
            }
            else if (_maxEntries < 0)
            {
                return true;
            }
            return _listToDraw?.Count < _maxEntries;
        }

        /// <summary>
        /// The new element is "NewItem" for strings and a default-constructed instance otherwise. A
        /// type without a parameterless constructor throws, and the exception is only logged, so
        /// the click does nothing.
        /// </summary>
        private void HandleAddButtonClicked()
        {
            try
            {
                object itemToAdd;
                if (_itemType == typeof(string))
                {
                    itemToAdd = "NewItem";
                }
                else
                {
                    itemToAdd = Activator.CreateInstance(_itemType);
                }
                AddItem(itemToAdd, true);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Holding Shift jumps the entry to the end. Without Shift it swaps with its neighbour, and
        /// the last entry stays where it is.
        /// </summary>
        private void OnItemWantsToMoveDown(int index)
        {
            if (_inputManager.IsShiftHeld())
            {
                MoveToBottom(index);
            }
            else
            {
                if (index < (_listToDraw.Count - 1))
                {
                    Swap(index, index + 1);
                }
            }
        }

        private void OnItemWantsToMoveUp(int index)
        {
            if (_inputManager.IsShiftHeld())
            {
                MoveToTop(index);
            }
            else
            {
                if (index > 0)
                {
                    Swap(index, index - 1);
                }
            }
        }

        /// <summary>
        /// Adding always expands the view so the new entry is visible. The notify flag lets bulk
        /// operations such as paste raise a single update and Refresh at the end.
        /// </summary>
        private void AddItem(object itemToAdd, bool notify)
        {
            _listToDraw.Add(itemToAdd);
            SpawnObject(itemToAdd, _listToDraw.Count - 1);
            if (notify)
            {
                OnValueUpdated.SafeInvoke();
            }
            if (_isExpanded == false)
            {
                SetExpanded(true);
            }
            if (notify)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Sorting first makes list position equal Index, so every entry after the removed one
        /// shifts down by one. Example: for Indexes 0 to 3, deleting 1 turns 2 and 3 into 1 and 2.
        /// If no entry has that index, nothing is removed, but notify still fires.
        /// </summary>
        private void DeleteItem(int index, bool notify)
        {
            UIListViewEntry item = _itemPool.ActiveEntries.FirstOrDefault(x => x.Index == index);
            if (item != null)
            {
                _itemPool.ActiveEntries.Sort((UIListViewEntry a, UIListViewEntry b) => { return a.Index.CompareTo(b.Index); });
                for (int i = index + 1; i < _itemPool.ActiveEntries.Count; ++i)
                {
                    _itemPool.ActiveEntries[i].Index -= 1;
                }

                _listToDraw.RemoveAt(index);
                _itemPool.Despawn(item);
            }

            if (notify)
            {
                OnValueUpdated.SafeInvoke();
                Refresh();
            }
        }


        private void OnItemWantsToBeDeleted(int index)
        {
            DeleteItem(index, true);
        }

        /// <summary>
        /// Writes the entry's edited object back into the list. This matters for value types, which
        /// the entry holds as a separate boxed copy.
        /// </summary>
        private void OnItemDataUpdated(int index)
        {
            UIListViewEntry item = _itemPool.ActiveEntries.First(x => x.Index == index);
            _listToDraw[index] = item.ObjectToDraw;
            OnValueUpdated.SafeInvoke();
            Refresh();
        }

        /// <summary>
        /// The header reads as the list name followed by the count, for example "Name (3)". The add
        /// button is shown or hidden from GetCanAddMoreItems.
        /// </summary>
        private void Refresh()
        {
            _settings.AddButton.Active = GetCanAddMoreItems();
            string extensionText = $"({_listToDraw.Count})".WarmStone();
            _settings.InformationText.Text = _listName + " " + extensionText;
            _settings.InformationText.SetTooltip(_listTooltip);
            foreach (UIListViewEntry item in _itemPool.ActiveEntries)
            {
                item.Refresh();
            }
        }

        /// <summary>
        /// Handlers are added with +=. A pooled entry that is reused therefore relies on
        /// HandleItemDespawned having cleared them, or events would fire twice.
        /// </summary>
        private void SpawnObject(object objectToDraw, int index)
        {
            UIListViewEntry newItem = _itemPool.Spawn();
            newItem.SetItem(objectToDraw, index, _getEntryNameCallback, _onDrawCallback, _onEntryDeletedCallback);
            newItem.MakeLastSibling();
            newItem.OnValueChanged += OnItemDataUpdated;
            newItem.OnItemWantsToBeDeleted += OnItemWantsToBeDeleted;
            newItem.OnItemWantsToMoveUp += OnItemWantsToMoveUp;
            newItem.OnItemWantsToMoveDown += OnItemWantsToMoveDown;
            newItem.OnItemWantsToBeCompletelyRedrawn += OnItemWantsToBeCompletelyRedrawn;
            newItem.SetInteractable(_isInteractable);
            newItem.SetRemoveButtonActive(_canRemoveEntries);
            newItem.SetMoveButtonsActive(_canMoveEntries);
        }

        /// <summary>
        /// Respawns the entry with the same object and index. Resort is needed because SpawnObject
        /// made the new entry the last sibling.
        /// </summary>
        private void OnItemWantsToBeCompletelyRedrawn(int index)
        {
            UIListViewEntry item = _itemPool.ActiveEntries.First(x => x.Index == index);

            object objectToKeep = item.ObjectToDraw;
            _itemPool.Despawn(item);
            SpawnObject(objectToKeep, index);

            Resort();
            Refresh();
        }

        private void HandleExpandClicked()
        {
            SetExpanded(!_isExpanded);
        }

        /// <summary>
        /// Exchanges both the data and the entry indexes, then Resort reorders the pool list and
        /// the on-screen sibling order to match.
        /// </summary>
        private void Swap(int indexA, int indexB)
        {
            UIListViewEntry itemA = _itemPool.ActiveEntries.First(x => x.Index == indexA);
            UIListViewEntry itemB = _itemPool.ActiveEntries.First(x => x.Index == indexB);
            object dataA = _listToDraw[indexA];
            _listToDraw[indexA] = _listToDraw[indexB];
            _listToDraw[indexB] = dataA;

            itemA.Index = indexB;
            itemB.Index = indexA;
            Resort();
            OnValueUpdated.SafeInvoke();
            Refresh();
        }

        /// <summary>
        /// RemoveAt(item.Index) depends on ActiveEntries being sorted, so that position equals
        /// Index. Renumbering afterwards restores that rule. Example: moving index 2 of [0,1,2]
        /// gives the order 2,0,1, renumbered to 0,1,2.
        /// </summary>
        private void MoveToTop(int index)
        {
            UIListViewEntry item = _itemPool.ActiveEntries.First(x => x.Index == index);
            object data = _listToDraw[index];

            _itemPool.ActiveEntries.RemoveAt(item.Index);
            _listToDraw.RemoveAt(index);
            _itemPool.ActiveEntries.Insert(0, item);
            _listToDraw.Insert(0, data);
            for (int i = 0; i < _itemPool.ActiveEntries.Count; ++i)
            {
                _itemPool.ActiveEntries[i].Index = i;
            }

            Resort();
            OnValueUpdated.SafeInvoke();
            Refresh();
        }

        /// <summary>
        /// The mirror of MoveToTop: the entry goes to the end and all indexes are renumbered from
        /// zero.
        /// </summary>
        private void MoveToBottom(int index)
        {
            UIListViewEntry item = _itemPool.ActiveEntries.First(x => x.Index == index);
            object data = _listToDraw[index];

            _itemPool.ActiveEntries.RemoveAt(item.Index);
            _listToDraw.RemoveAt(index);
            _itemPool.ActiveEntries.Add(item);
            _listToDraw.Add(data);
            for (int i = 0; i < _itemPool.ActiveEntries.Count; ++i)
            {
                _itemPool.ActiveEntries[i].Index = i;
            }

            Resort();
            OnValueUpdated.SafeInvoke();
            Refresh();
        }

        /// <summary>
        /// Sorts entries by Index and re-appends each one as the last sibling, so the visual order
        /// follows Index.
        /// </summary>
        private void Resort()
        {
            _itemPool.ActiveEntries.Sort((UIListViewEntry a, UIListViewEntry b) => { return a.Index.CompareTo(b.Index); });
            foreach (UIListViewEntry entry in _itemPool.ActiveEntries)
            {
                entry.MakeLastSibling();
            }
        }

        /// <summary>
        /// Zenject calls this on injection. The pool spawns entries under ContentParent and
        /// receives the container so that it can inject them.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            _itemPool = new SimpleGameObjectPool<UIListViewEntry>(
                _settings.EntryPrefab,
                _settings.ContentParent.transform,
                _container
            );
            _itemPool.OnDespawned += HandleItemDespawned;
        }

        private void OnDestroy()
        {
            if (_itemPool != null)
            {
                _itemPool.DespawnAll();
                _itemPool.OnDespawned -= HandleItemDespawned;
            }
            OnValueUpdated = null;
            _getEntryNameCallback = null;
            _onDrawCallback = null;
            _onEntryDeletedCallback = null;
        }

        /// <summary>
        /// Clears every handler SpawnObject attached, so a reused entry starts without subscribers.
        /// </summary>
        private void HandleItemDespawned(UIListViewEntry item)
        {
            if (item != null)
            {
                item.OnValueChanged = null;
                item.OnItemWantsToBeDeleted = null;
                item.OnItemWantsToMoveUp = null;
                item.OnItemWantsToMoveDown = null;
                item.OnItemWantsToBeCompletelyRedrawn = null;
                item.Clear();
            }
        }

        private void SetExpanded(bool isExpanded)
        {
            _isExpanded = isExpanded;
            _settings.ExpandedImage.gameObject.SetActive(isExpanded);
            _settings.NotExpandedImage.gameObject.SetActive(!isExpanded);
            _settings.ContentParent.Active = isExpanded;
        }


        /// <summary>
        /// Pushes the flag to the add button, the base InputIcon when there is one, and each active
        /// entry. Entries spawned later pick the flag up in SpawnObject.
        /// </summary>
        public bool Interactable
        {
            get => _isInteractable;
            set
            {
                _isInteractable = value;
                _settings.AddButton.Interactable = _isInteractable;
                if (InputIcon != null)
                {
                    InputIcon.SetVisible(value);
                }
                foreach (UIListViewEntry entry in _itemPool.ActiveEntries)
                {
                    entry.SetInteractable(_isInteractable);
                }
            }
        }

        /// <summary>
        /// Paste is offered only when the copied list has the same runtime type. Because paste
        /// replaces the whole list, it also needs an equal count when adding or removing is
        /// disabled, and it must fit a positive maximum. Example: with adding disabled, a list of 3
        /// and a clipboard of 4 hide the button.
        /// </summary>
        private void EvaluateClipboardButtons()
        {
            _settings.CopyToClipboardButton.Active = _listToDraw != null;
            bool showPaste = _listToDraw != null
                             && _clipboardUtility.GetCopiedList() != null
                             && _clipboardUtility.GetCopiedList().GetType() == _listToDraw.GetType();
            if (showPaste)
            {
                if (_canAddEntries == false || _canRemoveEntries == false)
                {
                    showPaste = _listToDraw.Count == _clipboardUtility.GetCopiedList().Count;
                }
            }
            if (showPaste && _maxEntries > 0 && _clipboardUtility.GetCopiedList().Count > _maxEntries)
            {
                showPaste = false;
            }
            _settings.PasteFromClipboardButton.Active = showPaste;
        }

        private void HandleClipboardChanged()
        {
            EvaluateClipboardButtons();
        }

        /// <summary>
        /// After confirmation, every entry is deleted from the last index down, so no other indexes
        /// have to shift. The copied items are then added without notifying, followed by a single
        /// OnValueUpdated and Refresh.
        /// </summary>
        private void HandlePasteFromClipboardButton()
        {
            _systemPopups.AskQuestion(
                _localizationHandler.GetText("Common/AreYouSure"),
                _localizationHandler.GetText("Common/Yes"),
                _localizationHandler.GetText("Common/No"),
                InputLevel.Popup
            ).Wait((AsyncResponse response) =>
            {
                if (response.Success)
                {
                    IList copiedList = _clipboardUtility.GetCopiedList(true);
                    if (copiedList != null)
                    {
                        for (int i = _listToDraw.Count - 1; i >= 0; --i)
                        {
                            DeleteItem(i, false);
                        }

                        foreach (object item in copiedList)
                        {
                            AddItem(item, false);
                        }
                        OnValueUpdated.SafeInvoke();
                        Refresh();
                    }
                }
            });
        }

        private void HandleCopyToClipboardButton()
        {
            _clipboardUtility.CopyList(_listToDraw);
        }
    }
}
