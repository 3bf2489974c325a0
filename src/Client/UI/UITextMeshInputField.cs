using System.Globalization;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A text input field on the UI: its text, what it accepts, whether it is shown and whether
    /// it has the keyboard focus.
    /// </summary>
    public class UITextMeshInputField : MonoBehaviour
    {
        private string _value = string.Empty;

        public InputFieldContentType ContentType { get; set; } = InputFieldContentType.Standard;

        public bool IsFocused { get; private set; }

        public bool Active
        {
            get => gameObject.activeSelf;
            set
            {
                gameObject.SetActive(value);
                if (!value)
                {
                    IsFocused = false;
                }
            }
        }

        /// <summary>The text; characters the content type does not accept are dropped.</summary>
        public string InputFieldValue
        {
            get => _value;
            set => _value = Filter(value ?? string.Empty);
        }

        /// <summary>Gives the field the keyboard focus.</summary>
        public void ActivateInputField()
        {
            IsFocused = true;
        }

        private string Filter(string text)
        {
            switch (ContentType)
            {
                case InputFieldContentType.IntegerNumber:
                    return new string(text.Where((c, i) => char.IsDigit(c) || (i == 0 && c == '-')).ToArray());
                case InputFieldContentType.DecimalNumber:
                    string separator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
                    return new string(text.Where((c, i) => char.IsDigit(c) || (i == 0 && c == '-') || separator.IndexOf(c) >= 0).ToArray());
                case InputFieldContentType.Alphanumeric:
                    return new string(text.Where(char.IsLetterOrDigit).ToArray());
                case InputFieldContentType.Name:
                    return new string(text.Where(c => char.IsLetter(c) || c == ' ' || c == '\'' || c == '-').ToArray());
                default:
                    return text;
            }
        }
    }
}
