using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// Something on screen that shows a details tooltip while hovered.
    /// </summary>
    public interface ITooltipable
    {
        /// <summary>
        /// The screen area the tooltip should stay clear of; null when there is none.
        /// </summary>
        Rect? ScreenBounds { get; }

        IDetails GetDetails(Vector2 mousePosition);
        IDetails GetSecondaryDetails(Vector2 mousePosition);
        IDetails[] GetAllSecondaryDetails(Vector2 mousePosition);
        void OnToolTipShown();
        void OnToolTipHidden();
    }
}
