using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A text on the UI: its text, its named colour and its opacity.
    /// </summary>
    public class UITextMesh : MonoBehaviour
    {
        private string _text = string.Empty;
        private FontColor _fontColor = FontColor.Default;
        private float _alpha = 1f;
        private bool _active = true;

        public string Text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public string text
        {
            get => Text;
            set => Text = value;
        }

        /// <summary>
        /// The named colour; setting it also sets color to that colour (keeping the opacity).
        /// </summary>
        public FontColor FontColor
        {
            get => _fontColor;
            set
            {
                _fontColor = value;
                Color named = FontManifest.Load().GetColor(value);
                color = new Color(named.r, named.g, named.b, _alpha);
            }
        }

        public Color color { get; set; } = Color.white;

        public float Alpha
        {
            get => _alpha;
            set
            {
                _alpha = Mathf.Clamp01(value);
                Color current = color;
                color = new Color(current.r, current.g, current.b, _alpha);
            }
        }

        public bool Active
        {
            get => _active;
            set => _active = value;
        }

        public void SetText(string value)
        {
            Text = value;
        }
    }
}
