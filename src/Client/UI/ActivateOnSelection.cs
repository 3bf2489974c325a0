/*
 * Toggles two groups of objects on a UI element: one for selection and one for pointer hover.
 * Selection objects follow the select and deselect events, OnEnable and OnDisable, but only light
 * up when the last reported input mode is in the configured mask. Hover objects light up on
 * pointer enter for allowed pointer types and go off on exit, deselect or disable.
 */
using System;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Activates or deactivates a GameObject when it is highlighted for input
    /// </summary>
    public sealed class ActivateOnSelection : UnityEngine.MonoBehaviour, ISelectHandler, IDeselectHandler, IControlChangeHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Each flag equals 1 shifted by the matching UIPointerType value, so MouseOrPen (1) maps
        /// to 2, Touch (2) to 4 and Tracked (3) to 8. Any is 14, the three bits combined.
        /// </summary>
        [FlagsAttribute] private enum UIPointerTypeMask
        {
            None = 0,
            MouseOrPen = 2,
            Touch = 4,
            Tracked = 8,
            Any = 14
        }

        [Header("Selected"), Tooltip("GameObjects that will activate when this object is selected.\nThese GameObjects will be deactivated on Start() if the object isn't selected")]
        [SerializeField] private GameObject[] _activeOnSelection;
        
        [Tooltip("Only activate when selected for the selected InputModes")]
        [SerializeField] private InputModeMask _activateSelectedFor = InputModeMask.Keyboard;

        [SerializeField, Header("Hover"), Tooltip("GameObjects that will activate when this object is hovered.\nThese GameObjects will be deactivated on Start() regardless the mouse hovers over them")]
        private GameObject[] _activeOnHover;

        [SerializeField, Tooltip("Only activate when detecting a hover from these Pointer Types")]
        private UIPointerTypeMask _activateHoverFor = UIPointerTypeMask.MouseOrPen;
        
        /// <summary>
        /// Holds the enum default until the first OnControlsChanged call assigns the reported mode.
        /// </summary>
        private InputMode _currentInputMode;
        private bool _isSelected;
        

        private void Start()
        {
            InputManagerStaticAccessUnsafe.RegisterControlChangeHandler(this, isStartup: true);
            // Applies the current selection state and hides hover objects at start. Both arrays
            // must be assigned, because the setters iterate them without null checks.
            SetSelectionObjectsActive(_isSelected); // Set the item inactive if it's not selected and the game is starting
            SetHoverObjectsActive(false);
        }

        private void OnEnable() // Catch missed Select Events, in case it is selected already
        {
            // Covers the case where this object was already selected when it became enabled, since
            // no select event would arrive for it.
            if (UnityEngine.EventSystems.EventSystem.current != null &&
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == gameObject)
            {
                _isSelected = true;
                SetSelectionObjectsActive(true);
            }
        }

        private void OnDisable()
        {
            _isSelected = false;
            SetSelectionObjectsActive(false);
            SetHoverObjectsActive(false);
        }

        private void OnDestroy()
        {
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);
        }

        public void OnSelect(BaseEventData eventData)
        {
            _isSelected = true;
            SetSelectionObjectsActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _isSelected = false;
            SetSelectionObjectsActive(false);
            SetHoverObjectsActive(false);
        }

        /// <summary>
        /// Reapplies the selection objects for the new mode, because a mode outside the mask must
        /// hide them while the object stays selected.
        /// </summary>
        public void OnControlsChanged(IInputManager inputManager)
        {
            _currentInputMode = inputManager.CurrentInputMode;
            
            // resetting the active objects in case selected objects changed
            if (_isSelected)
            {
                SetSelectionObjectsActive(true);
            }
        }

        private void SetSelectionObjectsActive(bool activate)
        {
            // The mode's integer value is shifted into a bit and tested against the mask, so an
            // allowed mode keeps the activate request and any other mode forces false.
            bool isActiveControl = ((1 << (int)_currentInputMode) & (int)_activateSelectedFor) != 0;
            activate &= isActiveControl;
            for (int i = 0; i < _activeOnSelection.Length; i++)
            {
                _activeOnSelection[i].SetActive(activate);
            }
        }

        private void SetHoverObjectsActive(bool activate)
        {
            for (int i = 0; i < _activeOnHover.Length; i++)
            {
                _activeOnHover[i].SetActive(activate);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Events that are not ExtendedPointerEventData are treated as MouseOrPen. For example,
            // a Touch pointer (value 2) gives bit 4, which passes only when the Touch flag is set.
            var extendedPointerEventData = eventData as ExtendedPointerEventData;
            var pointerType = extendedPointerEventData != null ? extendedPointerEventData.pointerType : UIPointerType.MouseOrPen;
            if (((1 << (int)pointerType) & (int)_activateHoverFor) != 0)
            {
                SetHoverObjectsActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit always hides the hover objects, whatever the pointer type.
            SetHoverObjectsActive(false);
        }
    }
}
