// Stand-in for the text library's TMP_InputField (TMPro): an editable text box holding its text and focus, draws nothing.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public bool isFocused { get; private set; }

        /// <summary>Gives the field the keyboard focus.</summary>
        public void ActivateInputField()
        {
            isFocused = true;
        }
    }
}
