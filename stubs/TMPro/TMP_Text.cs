// Stand-in for the text library's TMP_Text (TMPro): holds the text and its display settings, lays out and draws nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        /// <summary>How many characters are shown; the default shows them all.</summary>
        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>Nothing is laid out, so no text is ever cut off.</summary>
        public bool isTextTruncated => false;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }
}
