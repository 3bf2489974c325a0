/*
 * Shows one text label that follows the primary pointer. LateTick moves it to the pointer's screen
 * position every frame, ShowText enables it with new text, and HideText disables it. It starts
 * hidden from construction.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    using TMPro;
    using UnityEngine;

    public class CursorText : ILateTickable, ICursorText
    {
        private readonly UITextMesh _textMesh;
        private readonly IInputManager _inputManager;

        public CursorText(UITextMesh textMesh, IInputManager inputManager)
        {
            _textMesh = textMesh;
            _inputManager = inputManager;
            HideText();
        }

        public void LateTick()
        {
            // Runs even while the label is hidden, so it appears at the pointer as soon as it is
            // shown.
            _textMesh.transform.position = _inputManager.Screen.Primary.Position;
        }

        public void ShowText(string localizedText, float duration = -1.0f)
        {
            _textMesh.enabled = true;
            _textMesh.Text = localizedText;
        }

        public void HideText()
        {
            _textMesh.enabled = false;
        }
    }
}
