// Stand-in for the text library's TMP_Text (TMPro): holds the text, lays out and draws nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }
    }
}
