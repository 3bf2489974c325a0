/*
 * Drives a Toggle that is found or added on first use, and listens to its value changes exactly
 * once. Changes made by the player or through ToggleValue reach HandleValueChanged, which updates
 * the active image and then raises both callbacks. SetToggleWithoutNotify skips that listener, so
 * it updates the image itself. Dispose clears the callbacks after the base class has cleared the
 * tooltip and details.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A toggle on the UI: its value, label, the image shown while on, and callbacks for value
    /// changes made by the player or by setting ToggleValue.
    /// </summary>
    public class UIToggle : UITransform, IUISelectableHolder
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private UITextMesh _textMesh;
        [SerializeField] public Image activeImage;

        /// <summary>Raised when the value changes (not by SetToggleWithoutNotify).</summary>
        public Action OnToggleValueChanged { get; set; }

        /// <summary>Like OnToggleValueChanged, with this toggle.</summary>
        public Action<UIToggle> OnToggleValueChangedSelf { get; set; }

        /// <summary>
        /// Guards against adding the listener twice; without it, every GetToggle call would add
        /// another listener and each change would raise the callbacks once per call.
        /// </summary>
        private bool _listening;

        private Toggle GetToggle()
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>() ?? gameObject.AddComponent<Toggle>();
            }
            // Whichever member is used first hooks up the listener.
            if (!_listening)
            {
                _listening = true;
                _toggle.onValueChanged.AddListener(HandleValueChanged);
            }
            return _toggle;
        }

        public Selectable GetSelectable() => GetToggle();

        public UITextMesh GetTextMesh()
        {
            if (_textMesh == null)
            {
                // GetComponentInChildren also checks this object itself; a text mesh is added here
                // only when none is found.
                _textMesh = GetComponentInChildren<UITextMesh>() ?? gameObject.AddComponent<UITextMesh>();
            }
            return _textMesh;
        }

        public bool ToggleValue
        {
            get => GetToggle().isOn;
            set => GetToggle().isOn = value;
        }

        public void SetToggleWithoutNotify(bool value)
        {
            GetToggle().SetIsOnWithoutNotify(value);
            // Needed because the notify-free set never reaches HandleValueChanged, which would
            // otherwise keep the image in step.
            UpdateActiveImage(value);
        }

        public bool Interactable
        {
            get => GetToggle().interactable;
            set => GetToggle().interactable = value;
        }

        public string Text
        {
            get => GetTextMesh().Text;
            set => GetTextMesh().Text = value;
        }

        private void HandleValueChanged(bool value)
        {
            // The image is updated before the callbacks run, so the callbacks see it already shown
            // or hidden.
            UpdateActiveImage(value);
            OnToggleValueChanged?.Invoke();
            OnToggleValueChangedSelf?.Invoke(this);
        }

        private void UpdateActiveImage(bool value)
        {
            if (activeImage != null)
            {
                // The image is shown only while the toggle is on.
                activeImage.gameObject.SetActive(value);
            }
        }

        public override void Dispose()
        {
            // The base class runs first and clears the tooltip and details; dropping the callbacks
            // afterwards stops a disposed toggle from reaching its old listeners.
            base.Dispose();
            OnToggleValueChanged = null;
            OnToggleValueChangedSelf = null;
        }
    }
}
