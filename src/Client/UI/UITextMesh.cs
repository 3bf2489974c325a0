using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A text on the UI: its text, its named colour and its opacity.
    /// </summary>
    public class UITextMesh : MonoBehaviour, IUITextMesh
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
            /// <summary>How many characters show, from the start; all of them unless set lower.</summary>
        public int maxVisibleCharacters { get; set; } = int.MaxValue;

        /// <summary>True while not every character of the text shows.</summary>
        public bool isTextTruncated => maxVisibleCharacters < Text.Length;

        /// <summary>The characters per second of the last WriteText (0: none asked).</summary>
        public int WriteSpeed { get; private set; }

        /// <summary>The tooltip shown on hover; an empty one until set.</summary>
        public TooltipDescription Tooltip
        {
            get => _tooltip ??= new TooltipDescription(string.Empty);
            set => _tooltip = value;
        }

        private TooltipDescription _tooltip;

        public void SetTooltip(string text)
        {
            Tooltip = new TooltipDescription(text);
        }

        public void SetTooltip(string header, string text)
        {
            Tooltip = new TooltipDescription(header, text);
        }

        /// <summary>
        /// Writes the text letter by letter at the given speed. Nothing draws here, so the writing
        /// finishes at once: the whole text shows.
        /// </summary>
        public void WriteText(string value, int charactersPerSecond = 50)
        {
            WriteSpeed = charactersPerSecond;
            Text = value;
            maxVisibleCharacters = int.MaxValue;
        }

        /// <summary>Stops a text being written and clears it.</summary>
        public void AbortWriteText()
        {
            WriteSpeed = 0;
            Text = string.Empty;
            maxVisibleCharacters = int.MaxValue;
        }

        /// <summary>Fades the opacity to the given value; with nothing drawn it is reached at once.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Alpha = alpha;
        }
    }
}
