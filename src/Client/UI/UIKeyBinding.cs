/*
 * A key-binding row that shows a label and clones a hidden template entry once per binding.
 * Default bindings are read-only; override bindings call a remove callback when clicked. An
 * optional plus button can also be shown. The label is cached from child components in Awake
 * through ForceInitialize, and the Text and TextColor properties only work once that has run.
 * ClearButtons destroys the spawned entries, and Dispose additionally detaches the plus button's
 * handlers.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Please use IUIKeyBinding whenever possible instead of typing UIKeyBinding.
    /// </summary>
    public class UIKeyBinding : UITransform, IUIKeyBinding
    {
        /// <summary>
        /// Spawned entry clones that ClearButtons destroys. The template prefab itself is never
        /// added.
        /// </summary>
        private List<UIKeyBindingEntry> _buttons = new List<UIKeyBindingEntry>();
        private Text _text;
        private UITextMesh _textMesh;

        [SerializeField]
        private UIKeyBindingEntry _bindButtonPrefab;
        [SerializeField]
        private UIButton _plusButton;
        
        /// <summary>
        /// Looks the child Text up once and caches it. The lookup is retried while the cache is
        /// still null.
        /// </summary>
        private Text GetText()
        {
            if (_text == null)
            {
                _text = GetComponentInChildren<Text>();
            }
            return _text;
        }

        private UITextMesh GetTextMesh()
        {
            if (_textMesh == null)
            {
                _textMesh = GetComponentInChildren<UITextMesh>();
            }
            return _textMesh;
        }

        /// <summary>
        /// The template and the plus button start hidden, so only clones activated by the Add
        /// methods become visible.
        /// </summary>
        private void Awake()
        {
            _plusButton.gameObject.SetActive(false);
            _bindButtonPrefab.gameObject.SetActive(false);
            ForceInitialize();
        }

        private void OnDestroy()
        {
            _plusButton.OnClicked = null;
        }

        /// <summary>
        /// Fills both caches. The Text and TextColor properties read the cached fields directly, so
        /// before this has run they return string.Empty and white and ignore writes.
        /// </summary>
        public void ForceInitialize()
        {
            GetText();
            GetTextMesh();
        }

        /// <summary>
        /// Reading prefers the UITextMesh over the legacy Text. Writing updates whichever of the
        /// two exist, so both stay in step.
        /// </summary>
        public string Text
        {
            get
            {
                if (_textMesh != null)
                {
                    return _textMesh.Text;
                }
                else if (_text != null)
                {
                    return _text.text;
                }
                return string.Empty;
            }
            set
            {
                if (_textMesh != null)
                {
                    _textMesh.Text = value;
                }
                if (_text != null)
                {
                    _text.text = value;
                }
            }
        }

        /// <summary>
        /// Follows the same precedence as Text, and falls back to white when no text component was
        /// found.
        /// </summary>
        public Color TextColor
        {
            get
            {
                if (_textMesh != null)
                {
                    return _textMesh.color;
                }
                else if (_text != null)
                {
                    return _text.color;
                }
                return Color.white;
            }
            set
            {
                if (_textMesh != null)
                {
                    _textMesh.color = value;
                }
                if (_text != null)
                {
                    _text.color = value;
                }
            }
        }

        /// <summary>
        /// Clones the template under the template's own parent. DisableInput detaches the click and
        /// hover handlers, so a default binding never shows the remove icon and never raises
        /// OnClicked.
        /// </summary>
        public void AddDefaultBinding(string text)
        {
            GameObject button = GameObject.Instantiate(_bindButtonPrefab.gameObject, _bindButtonPrefab.transform.parent);
            button.SetActive(true);
            button.GetComponent<Button>().interactable = false;
            UIKeyBindingEntry entry = button.GetComponent<UIKeyBindingEntry>();
            entry.SetText(text);
            entry.DisableInput();
            _buttons.Add(entry);
        }

        /// <summary>
        /// The clone is named after the action identifier. Clicking it invokes onRemove, and
        /// onRemove may be null.
        /// </summary>
        public void AddOverrideButton(ActionReference action, string text, string tooltip, Action onRebind, Action onRemove)
        {
            GameObject button = GameObject.Instantiate(_bindButtonPrefab.gameObject, _bindButtonPrefab.transform.parent);
            UIKeyBindingEntry entry = button.GetComponent<UIKeyBindingEntry>();
            entry.gameObject.SetActive(true);
            entry.SetText(text);
            entry.SetTooltip(tooltip);
            entry.name = action.Identifier;
            entry.OnClicked += () => { onRemove?.Invoke(); };
            _buttons.Add(entry);
        }

        /// <summary>
        /// Handlers are added with +=, so each call stacks another one. They are cleared only by
        /// OnDestroy or Dispose, not by ClearButtons.
        /// </summary>
        public void AddPlusButton(string tooltip, bool interactable, Action onClicked)
        {
            _plusButton.Active = true;
            _plusButton.Interactable = interactable;
            _plusButton.OnClicked += () => { onClicked?.Invoke(); };
            _plusButton.Tooltip = new TooltipDescription(tooltip);
        }

        /// <summary>
        /// Clearing OnClicked before Destroy stops a pending click from reaching the remove
        /// callback of a row that is being torn down.
        /// </summary>
        public void ClearButtons()
        {
            foreach (UIKeyBindingEntry entry in _buttons)
            {
                entry.OnClicked = null;
                GameObject.Destroy(entry.gameObject);
            }
            _buttons.Clear();
        }

        public override void Dispose()
        {
            ClearButtons();
            _plusButton.OnClicked = null;
            base.Dispose();
        }
    }
}
