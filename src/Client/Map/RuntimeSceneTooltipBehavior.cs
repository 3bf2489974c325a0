/*
 * Scene component that supplies tooltip content through assignable callbacks. GetDetails passes
 * the mouse position to OnGetTooltip, and the shown and hidden notifications raise the matching
 * actions. It offers no secondary details and no screen bounds, and it rejects SetTooltip.
 */
using UnityEngine;
using SongsOfConquest.Common.Details;
using System;
using SongsOfConquest.Client.Menu.Tooltip;

namespace SongsOfConquest.Client.Map
{
    public class RuntimeSceneTooltipBehavior : MonoBehaviour, ITooltipable
    {
        public System.Action OnTooltipShownEvent { get; set; }

        public System.Action OnTooltipHiddenEvent { get; set; }

        public Func<Vector2, IDetails> OnGetTooltip { get; set; }

        /// <summary>
        /// This is always null, so no bounds rectangle is reported.
        /// </summary>
        public Rect? ScreenBounds { get => default(Rect?); }

        public IDetails GetDetails(Vector2 mousePosition)
        {
            // Returns null when no callback is assigned.
            return OnGetTooltip?.Invoke(mousePosition);
        }

        public IDetails GetSecondaryDetails(Vector2 mousePosition)
        {
            return null;
        }

        public IDetails[] GetAllSecondaryDetails(Vector2 mousePosition)
        {
            return null;
        }

        public void SetTooltip(SongsOfConquest.Client.Menu.Tooltip.TooltipDescription tooltip)
        {
            // Content comes only from OnGetTooltip, so any call to SetTooltip throws.
            throw new NotImplementedException("This class does not support setting a tooltip!");
        }

        public void OnToolTipShown()
        {
            OnTooltipShownEvent?.Invoke();
        }

        public void OnToolTipHidden()
        {
            OnTooltipHiddenEvent?.Invoke();
        }
    }
}
