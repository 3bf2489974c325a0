/*
 * A single binding button that fades its label and shows a remove icon while hovered, and forwards
 * clicks to OnClicked. The button's handlers are attached in OnEnable and detached in OnDisable or
 * DisableInput.
 */
using System;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A single clickable button entry in a UIKeyBinding.
    /// Shows a remove icon on hover.
    /// </summary>
    public class UIKeyBindingEntry : MonoBehaviour
    {
        [SerializeField]
        private UIButton _button;
        [SerializeField]
        private UITextMesh _text;
        [SerializeField]
        private UIImage _removeIcon;

        /// <summary>
        /// Set by the owning row. It is invoked only while the button handlers are attached.
        /// </summary>
        public Action OnClicked;

        private void Awake()
        {
            _removeIcon.Active = false;
        }

        private void OnEnable()
        {
            _button.OnClicked += HandleButtonClicked;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonClicked;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
        }

        private void HandleButtonClicked()
        {
            OnClicked?.Invoke();
        }

        /// <summary>
        /// An alpha of 0.03 leaves the label almost invisible, so the remove icon drawn over it
        /// reads clearly.
        /// </summary>
        private void HandleHoverEnter(IUIButton btn)
        {
            _removeIcon.Active = true;
            _text.Alpha = 0.03f;
        }
        
        private void HandleHoverExit(IUIButton btn)
        {
            _removeIcon.Active = false;
            _text.Alpha = 1.0f;
        }

        public void SetText(string text)
        {
            _text.text = text;
        }

        public void SetTooltip(string text)
        {
            _button.Tooltip = new TooltipDescription(text);
        }

        /// <summary>
        /// Reuses OnDisable to detach the handlers. If Unity later disables the object, removing
        /// the handlers again is a no-op for C# events.
        /// </summary>
        public void DisableInput()
        {
            OnDisable();
        }
    }
}
