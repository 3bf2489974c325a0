/*
 * Shows a pooled UI portrait of a unit with a recolored background, reports pointer selection by
 * id, and supplies a tooltip that is built on first use. The pool's Reinitialize passes the spawn
 * arguments plus the injected localization handler into Set, which resets the cached tooltip,
 * assigns sprite, id and colors, and sizes the rect. Pointer enter and pointer down both raise
 * OnSelected, and pointer exit raises OnDeselected. GetDetails asks the tooltip provider once per
 * Set and copies its header and text into one reused details object.
 */
using System;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.View.Misc;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.View.Menu
{
    public class UnitPortrait : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ITooltipable
    {
        [SerializeField] 
        private Image _image;
        [SerializeField]
        private Recolor _bgRecolor;
        
        private ITooltipProvider _tooltipProvider;
        private TooltipDescription _cachedTooltipDescription;
        private ILocalizationHandler _localizationHandler;
        
        /// <summary>
        /// Canvas on the root of the hierarchy, looked up in Set; it stays null when the root has
        /// none, and ScreenBounds then returns null.
        /// </summary>
        private Canvas _canvas;

        public Action<int> OnSelected;
        public Action<int> OnDeselected;

        public void Set(ITooltipProvider tooltipProvider, Sprite sprite, int id, ColorCollection colors, Size size, ILocalizationHandler localizationHandler)
        {
            // Cleared so that a pooled portrait reused for another unit does not show the previous
            // unit's tooltip; GetDetails rebuilds it on the next request.
            _cachedTooltipDescription = null;
            
            _tooltipProvider = tooltipProvider;
            _localizationHandler = localizationHandler;
            
            _image.sprite = sprite;
            _canvas = transform.root.GetComponent<Canvas>();
            _id = id;

            _bgRecolor.SetColors(colors);

            SetSize(size);
        }

        public void SetSize(Size size)
        {
            // Large gives a 48 by 48 square and Small gives 32 by 32.
            var newSize = size == Size.Large ? 48 : 32;
            GetComponent<RectTransform>().sizeDelta = Vector2.one * newSize;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnSelected.SafeInvoke(_id);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnSelected.SafeInvoke(_id);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnDeselected.SafeInvoke(_id);
        }

        private int _id;

        /// <summary>
        /// One instance is reused by every GetDetails call, so its fields are overwritten on each
        /// call.
        /// </summary>
        private PlainTextDetails _details = new PlainTextDetails();

        public Rect? ScreenBounds
        {
            get
            {
                if (transform is RectTransform rect && _canvas != null)
                {
                    return GameObjectUtility.GetPixelRectFromTransform(rect, _canvas);
                }
                return null;
            }
        }

        public IDetails GetDetails(Vector2 mousePosition)
        {
            if (_cachedTooltipDescription == null)
            {
                _cachedTooltipDescription = _tooltipProvider.GetTooltip(_localizationHandler);
            }
            _details.Title = _cachedTooltipDescription.Header;
            _details.TitleKey = _cachedTooltipDescription.HeaderKey;
            _details.Text = _cachedTooltipDescription.Text;
            _details.TextKey = _cachedTooltipDescription.TextKey;
            return _details;
        }
        
        public IDetails GetSecondaryDetails(Vector2 mousePosition)
        {
            return null;
        }

        public IDetails[] GetAllSecondaryDetails(Vector2 mousePosition)
        {
            return null;
        }

        public void OnToolTipShown() { }
        public void OnToolTipHidden() { }

        public enum Size
        {
            Small,
            Large
        }

        /// <summary>
        /// Zenject memory pool: Spawn arguments arrive in Reinitialize in the same order and are
        /// forwarded to Set along with the handler given at construction.
        /// </summary>
        public class Pool : MonoMemoryPool<ITooltipProvider, Sprite, int, ColorCollection, Size, UnitPortrait>
        {
            public Pool(ILocalizationHandler localizationHandler)
            {
                // A null handler is rejected when the pool is built; every portrait this pool
                // spawns receives this handler.
                if (localizationHandler == null)
                    throw new ArgumentNullException(nameof(localizationHandler));
                
                _localizationHandler = localizationHandler;
            }
            
            private ILocalizationHandler _localizationHandler;
            
            protected override void Reinitialize(ITooltipProvider tooltipProvider, Sprite portrait, int id, ColorCollection colors, Size size, UnitPortrait item)
            {
                item.Set(tooltipProvider, portrait, id, colors, size, _localizationHandler);
            }
        }
    }
}
