using UnityEngine;

namespace SongsOfConquest.Client.View.Misc
{
    /// <summary>Screen measurements of UI objects.</summary>
    public static class GameObjectUtility
    {
        /// <summary>
        /// The screen rectangle, in pixels, covered by the rect transform: its rect placed at its
        /// world position, scaled by its world scale.
        /// </summary>
        public static Rect GetPixelRectFromTransform(RectTransform rectTransform, Canvas canvas)
        {
            Rect rect = rectTransform.rect;
            Vector3 position = rectTransform.position;
            Vector3 scale = rectTransform.lossyScale;
            return new Rect(
                position.x + rect.x * scale.x,
                position.y + rect.y * scale.y,
                rect.width * scale.x,
                rect.height * scale.y);
        }
    }
}
