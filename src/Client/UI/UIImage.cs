/*
 * Wraps the Image on this game object, which is found or added on first use and then cached. Every
 * property goes through GetImage, so none of them needs the Image assigned in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// An image on the UI: its sprite, colour, opacity and place, over the Image of its game
    /// object.
    /// </summary>
    public class UIImage : UITransform, IUIImage
    {
        [SerializeField] private Image _image;

        public Image GetImage()
        {
            // An Image assigned in the editor is used as is; otherwise the lookup or add happens
            // once and later calls reuse the cached one.
            if (_image == null)
            {
                _image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
            }
            return _image;
        }

        public Sprite Sprite
        {
            get => GetImage().sprite;
            set => GetImage().sprite = value;
        }

        public Color SpriteColor
        {
            get => GetImage().color;
            set => GetImage().color = value;
        }

        /// <summary>The opacity of the image colour.</summary>
        public float Alpha
        {
            get => GetImage().color.a;
            set
            {
                // Color is a struct, so it is copied, rebuilt with the new alpha and written back.
                // Setting Alpha to 0.5 keeps the red, green and blue channels.
                var color = GetImage().color;
                GetImage().color = new Color(color.r, color.g, color.b, value);
            }
        }

        public Vector2 AnchoredPosition
        {
            // Under a RectTransform the anchored position is used; a plain Transform falls back to
            // localPosition, dropping z when read and setting z to 0 when written.
            get => transform is RectTransform rect ? rect.anchoredPosition : (Vector2)transform.localPosition;
            set
            {
                if (transform is RectTransform rect)
                {
                    rect.anchoredPosition = value;
                }
                else
                {
                    transform.localPosition = value;
                }
            }
        }
    }
}
