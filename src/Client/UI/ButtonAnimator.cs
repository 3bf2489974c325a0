/*
 * Gives a button hover and press feedback by nudging its layout group's vertical padding, and dims
 * its child Text when the button stops being interactable. Awake takes a snapshot of the starting
 * padding. The pointer handlers then rebuild the padding from that snapshot plus an offset, so
 * shifts never add up. Update checks the Button's interactable flag every frame and changes text
 * alpha only when the flag flips.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(HorizontalOrVerticalLayoutGroup))]
    public class ButtonAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private int _upOffset;
        [SerializeField] private int _downOffset = 1;
        
        private Button _button;
        private HorizontalOrVerticalLayoutGroup _layoutGroup;
        private RectOffset _originalPadding = null;
        
        /// <summary>
        /// Starts true, so a button that begins non-interactable is dimmed on the first Update. A
        /// button that begins interactable keeps its authored text alpha until the flag changes.
        /// </summary>
        private bool _wasInteractible = true;

        void Awake()
        {
            _button = GetComponent<Button>();
            _layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
            
            if (_button == null) {
                throw new  System.ArgumentNullException("Missing Button!"); 
            }
            
            if (_layoutGroup == null) {
                throw new  System.ArgumentNullException("Missing Layout Group!"); 
            }
            // The padding is copied by value, so every offset is applied against the authored
            // padding and never against one that was already shifted.
            _originalPadding = new RectOffset(
                _layoutGroup.padding.left, 
                _layoutGroup.padding.right, 
                _layoutGroup.padding.top, 
                _layoutGroup.padding.bottom);
        }

        void Update()
        {
            if (_button.interactable != _wasInteractible)
            {
                SetTextAlpha(_button.interactable ? 1f : 0.5f);
                _wasInteractible = _button.interactable;
            }
        }
        
        void SetTextAlpha(float alpha)
        {
            foreach (var childText in GetComponentsInChildren<Text>()) {
                childText.color = new Color(
                    childText.color.r,
                    childText.color.g,
                    childText.color.b,
                    alpha);
            } 
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_button.interactable) {
                SetTextOffset(_upOffset);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetTextOffset(0);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_button.interactable) {
                SetTextOffset(_downOffset);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing goes back to zero offset even if the pointer is still over the button; the
            // hover offset comes back only on the next enter.
            SetTextOffset(0);
        }

        private void SetTextOffset(int offset)
        {
            // Moves the content down by offset while total vertical padding stays the same: top 4
            // and bottom 6 with offset 1 become top 5 and bottom 5.
            _layoutGroup.padding = new RectOffset(
                _originalPadding.left, 
                _originalPadding.right, 
                _originalPadding.top + offset, 
                _originalPadding.bottom - offset); 
        }
    }
}
