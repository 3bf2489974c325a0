/*
 * A key-binding row showing a default binding, override buttons with rebind and remove callbacks,
 * and a plus button, with a call to clear its buttons.
 */
using SongsOfConquest.Client.InputManagement;
using System;

namespace SongsOfConquest.Client.UI
{
    public interface IUIKeyBinding : IUITransform, IUIText
    {
        void AddDefaultBinding(string text);
        void AddOverrideButton(ActionReference action, string text, string tooltip, Action onRebind, Action onRemove);
        void ClearButtons();
        void AddPlusButton(string tooltip, bool interactable, Action onClicked);
    }
}
