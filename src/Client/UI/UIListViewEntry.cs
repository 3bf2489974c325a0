/*
 * Represents one row of an editable list view. It holds an object and its index, shows a numbered
 * title, and offers buttons to remove, reorder, expand or collapse, copy and paste. The owning
 * list supplies the object, a naming function, and draw and delete callbacks through SetItem, and
 * it reacts to requests raised through the Action properties, each of which receives this entry's
 * index. Button and clipboard handlers are subscribed in OnEnable and removed in OnDisable.
 * Pasting asks for confirmation, replaces the object, and then asks the owner to redraw the row.
 */
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Fennelia.Analytics;
using Fennelia.Utilities;
using Newtonsoft.Json;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Localization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIListViewEntry : UITransform
    {
        #region Member Fields
        [SerializeField]
        private UIListViewEntrySettings _settings;

        [Inject]
        private IClipboardUtility _clipboardUtility = default;

        [Inject]
        private ILocalizationHandler _localizationHandler = default;

        /// <summary>
        /// Stays at -1 until SetItem runs. Every request event carries this value, and the Index
        /// setter lets the owner renumber rows.
        /// </summary>
        private int _index = -1;
        private bool _isExpanded = false;

        private object _objectToDraw;

        private Func<UIListViewEntry, string> _getEntryName;

        [Inject]
        private ISystemPopups _systemPopups = default;

        /// <summary>
        /// Invoked on remove, on Clear and after a paste. In each case, the row's current content
        /// is about to be discarded or rebuilt.
        /// </summary>
        private Action<UIListViewEntry> _onEntryDeletedCallback;
        private Action<UITransform, UIListViewEntry> _onDrawCallback;
        #endregion

        #region Properties
        public Action<int> OnItemWantsToBeDeleted { get; set; }
        public Action<int> OnItemWantsToMoveUp { get; set; }
        public Action<int> OnItemWantsToMoveDown { get; set; }
        public Action<int> OnValueChanged { get; set; }
        public Action<int> OnItemWantsToBeCompletelyRedrawn { get; set; }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public object ObjectToDraw => _objectToDraw;
        #endregion

        #region Monobehaviour
        private void OnEnable()
        {
            _settings.RemoveButton.OnClicked += HandleRemoveClicked;
            _settings.MoveUpButton.OnClicked += HandleMoveUpClicked;
            _settings.MoveDownButton.OnClicked += HandleMoveDownClicked;
            _settings.ExpandButton.OnClicked += HandleExpandClicked;
            _settings.CopyToClipboardButton.OnClicked += HandleCopyToClipboardButton;
            _settings.PasteFromClipboardButton.OnClicked += HandlePasteFromClipboardButton;

            _clipboardUtility.OnClipboardChanged += HandleClipboardChanged;
        }

        private void OnDisable()
        {
            _settings.RemoveButton.OnClicked -= HandleRemoveClicked;
            _settings.MoveUpButton.OnClicked -= HandleMoveUpClicked;
            _settings.MoveDownButton.OnClicked -= HandleMoveDownClicked;
            _settings.ExpandButton.OnClicked -= HandleExpandClicked;
            _settings.CopyToClipboardButton.OnClicked -= HandleCopyToClipboardButton;
            _settings.PasteFromClipboardButton.OnClicked -= HandlePasteFromClipboardButton;

            _clipboardUtility.OnClipboardChanged -= HandleClipboardChanged;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// The per-entry callback runs before OnItemWantsToBeDeleted is raised with the index.
        /// </summary>
        private void HandleRemoveClicked()
        {
            _onEntryDeletedCallback.SafeInvoke(this);
            OnItemWantsToBeDeleted.SafeInvoke(_index);
        }

        private void HandleMoveUpClicked()
        {
            OnItemWantsToMoveUp.SafeInvoke(_index);
        }

        private void HandleMoveDownClicked()
        {
            OnItemWantsToMoveDown.SafeInvoke(_index);
        }

        /// <summary>
        /// The stored object is replaced before OnValueChanged fires, so a listener that reads
        /// ObjectToDraw sees the new value.
        /// </summary>
        public void ReportValueChanged(object updatedObject)
        {
            _objectToDraw = updatedObject;
            OnValueChanged.SafeInvoke(_index);
        }
        #endregion

        /// <summary>
        /// The fields are stored first because the draw callback and Refresh read them. The row
        /// starts expanded, so the drawn content is visible.
        /// </summary>
        public void SetItem(object objectToDraw, int index, Func<UIListViewEntry, string> getEntryName, Action<UITransform, UIListViewEntry> onDrawCallback, Action<UIListViewEntry> onEntryDeletedCallback)
        {
            _objectToDraw = objectToDraw;
            _index = index;
            _getEntryName = getEntryName;
            _onEntryDeletedCallback = onEntryDeletedCallback;
            _onDrawCallback = onDrawCallback;

            _settings.CopyToClipboardButton.Tooltip.Text = _localizationHandler.GetText("Common/CopyToClipboardButton/Tooltip");
            _settings.PasteFromClipboardButton.Tooltip.Text = _localizationHandler.GetText("Common/PasteFromClipboardButton/Tooltip");

            SetExpanded(true);
            _onDrawCallback.SafeInvoke(this._settings.ContentParent, this);
            Refresh();
        }

        public void Refresh()
        {
            var displayName = _getEntryName?.Invoke(this) ?? string.Empty;

            // Example: index 3 with the name "Knight" gives the WarmStone-styled "3" followed by "
            // Knight". A null naming function leaves only the number.
            var entryNumber = $"{Index}".WarmStone();
            _settings.InformationText.Text = entryNumber + " " + displayName;

            EvaluateClipboardButtons();
        }

        public void Clear()
        {
            // Runs the delete callback before destroying the content drawn under ContentParent.
            _onEntryDeletedCallback.SafeInvoke(this);
            _settings.ContentParent.DestroyAllChildren(false);
        }

        public void SetInteractable(bool isInteractable)
        {
            _settings.RemoveButton.Interactable = isInteractable;
        }

        public void SetRemoveButtonActive(bool active)
        {
            _settings.RemoveButton.Active = active;
        }

        public void SetMoveButtonsActive(bool active)
        {
            _settings.MoveUpButton.Active = active;
            _settings.MoveDownButton.Active = active;
        }

        private void ToggleExpanded()
        {
            SetExpanded(!_isExpanded);
        }

        private void SetExpanded(bool isExpanded)
        {
            _isExpanded = isExpanded;
            _settings.ExpandedImage.gameObject.SetActive(isExpanded);
            _settings.NotExpandedImage.gameObject.SetActive(!isExpanded);
            _settings.ContentParent.Active = isExpanded;
        }

        private void HandleExpandClicked()
        {
            ToggleExpanded();
        }

        private void EvaluateClipboardButtons()
        {
            // Copy is offered whenever there is an object, whatever the clipboard holds.
            _settings.CopyToClipboardButton.Active = _objectToDraw != null;

            var copiedObject = _clipboardUtility.GetCopiedGenericObject(false);
            var clipboardIsEmpty = copiedObject == null;
            var noType = _objectToDraw == null;

            // Paste is offered only when both objects exist and share the exact same runtime type,
            // so a subclass instance on the clipboard does not qualify.
            var active = !noType && !clipboardIsEmpty && copiedObject.GetType() == _objectToDraw.GetType();

            _settings.PasteFromClipboardButton.Active = active;
        }

        private void HandleClipboardChanged()
        {
            EvaluateClipboardButtons();
        }

        private void HandlePasteFromClipboardButton()
        {
            // Nothing changes unless the user confirms. A refusal, or an empty clipboard at the
            // moment of answering, returns without any effect.
            _systemPopups.AskQuestion(_localizationHandler.GetText("Common/AreYouSure"), _localizationHandler.GetText("Common/Yes"), _localizationHandler.GetText("Common/No"), InputLevel.System)
                .Wait(response =>
                   {
                      if (!response.Success)
                      {
                          return;
                      }
                   
                      var objFromClipboard = _clipboardUtility.GetCopiedGenericObject(true);
                   
                      if (objFromClipboard == null)
                      {
                          return;
                      }
                   
                      ReportValueChanged(objFromClipboard);
                   
                      // After the value is replaced, the delete callback runs and the owner is
                      // asked to redraw this index from scratch.
                      _onEntryDeletedCallback.SafeInvoke(this);
                      OnItemWantsToBeCompletelyRedrawn.SafeInvoke(_index);
                   });
        }

        private void HandleCopyToClipboardButton()
        {
            // Copies the object even when it is null, although the copy button is hidden in that
            // case.
            _clipboardUtility.CopyObject(_objectToDraw);
        }
    }
}
