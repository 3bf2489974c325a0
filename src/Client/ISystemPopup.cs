/*
 * Popup view contract: set header, message, button labels and an optional input field, show or
 * hide it, and read input back; button clicks arrive through settable callbacks.
 */
using System;

namespace SongsOfConquest.Client
{
    public interface ISystemPopup
    {
        Action OnConfirmButtonClicked { get; set; }
        Action OnCancelButtonClicked { get; set; }
        void Show();
        void Hide();
        void SetHeader(string text);
        void SetMessage(string text);
        void SetConfirmButton(string text);
        void SetCancelButton(string text);
        void SetInputField(string text = "");
        string GetInputFieldValue();
    }
}
