/*
 * Builds a dropdown of filter toggles that opens and closes from one button and tints an icon to
 * show whether any filtering applies. Callers add options one at a time with AddOption, and each
 * toggle's change is passed on through OnToggleChanged with the toggle's position among its
 * siblings. Any primary or secondary screen click outside the dropdown button closes the list, as
 * does the UI Cancel action, which is registered only while the list is shown. The injected input
 * manager must be in place before Awake, since Awake subscribes to its click events straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIFilterDropdown : MonoBehaviour
    {
        [SerializeField]
        private UIToggle _uiTogglePrefab = null;
        [SerializeField]
        private UITransform _toggleContainer = null;
        [SerializeField]
        private UIButton _dropDownButton = null;
        [SerializeField]
        private UIImage _icon;
        /// <summary>
        /// Icon tint used while at least one option is on and at least one is off.
        /// </summary>
        [SerializeField]
        private Color _activeFilterColor;
        /// <summary>
        /// Icon tint used when every option has the same value, including when there are no
        /// options.
        /// </summary>
        [SerializeField]
        private Color _inactiveFilterColor;
        [SerializeField]
        private Material _disabledMaterial;
        
        [Inject]
        private IInputManager _inputManager;

        /// <summary>
        /// Receives the toggle's sibling index under the container and its new value.
        /// </summary>
        public Action<int, bool> OnToggleChanged;
        
        /// <summary>
        /// Every option toggle is given this same navigation group value.
        /// </summary>
        private const int DropDownNavigationGroup = 23;
        
        private void Awake()
        {
            _dropDownButton.OnClicked += ToggleContainer;

            _inputManager.Screen.Primary.OnClick += HandleClick;
            _inputManager.Screen.Secondary.OnClick += HandleClick;

            // Starts closed, so the first click on the button opens it.
            _toggleContainer.Active = false;
        }
        
        /// <summary>
        /// Creates a toggle under the container and sets its state without notifying, so adding an
        /// option never raises OnToggleChanged. A non-interactable option keeps its active image
        /// shown and draws it with the disabled material, while interactable options get a null
        /// material. The tooltip is only set when tooltip text is given.
        /// </summary>
        public void AddOption(string localizedName, bool value, bool interactable = true, string localizedTooltip = "")
        {
            UIToggle toggle = Instantiate(original: _uiTogglePrefab, parent: _toggleContainer.transform);
            toggle.Text = localizedName;
            toggle.SetToggleWithoutNotify(value);
            toggle.Interactable = interactable;
            toggle.GetSelectable().navigationGroup = DropDownNavigationGroup;
            toggle.GetTextMesh().FontColor = interactable ? FontColor.NormalText : FontColor.DisabledText;
 
            if (!interactable)
            {
                toggle.activeImage.enabled = true;
            }
            
            toggle.activeImage.material = interactable ? null : _disabledMaterial;

            if (!string.IsNullOrEmpty(localizedTooltip))
            {
                toggle.GetTextMesh().SetTooltip(string.Empty, localizedTooltip);
            }

            toggle.OnToggleValueChanged += () =>
            {
                // The reported index is read when the toggle changes, not when it is added, so it
                // follows any later reordering of the container's children.
                OnToggleChanged?.SafeInvoke(toggle.transform.GetSiblingIndex(), toggle.ToggleValue);
                EvaluateColor();
            };
            _toggles.Add(toggle);
            EvaluateColor();
        }

        /// <summary>
        /// Sets every option to the same value, which always leaves the icon in its inactive tint.
        /// </summary>
        public void SetAll(bool value)
        {
            foreach (UIToggle t in _toggles)
            {
                t.ToggleValue = value;
            }
            
            EvaluateColor();
        }

        void EvaluateColor()
        {
            _icon.SpriteColor = NoFiltersActive() ? _inactiveFilterColor : _activeFilterColor;
        }

        /// <summary>
        /// True when the toggles are all on or all off, because either state filters nothing. For
        /// example, with values on, off, on, neither check holds and the result is false. An empty
        /// list passes both checks and returns true.
        /// </summary>
        public bool NoFiltersActive()
        {
             bool on = _toggles.All(toggle => toggle.ToggleValue);
             bool off = _toggles.All(toggle => !toggle.ToggleValue);
             return on || off;
        }

        private void OnDestroy()
        {
            _toggleContainer.DestroyAllChildren();
            _dropDownButton.OnClicked -= ToggleContainer;
            _inputManager.Screen.Primary.OnClick -= HandleClick;
            _inputManager.Screen.Secondary.OnClick -= HandleClick;
        }

        /// <summary>
        /// Called for every primary or secondary click, whether the list is open or not. Hits on
        /// the dropdown button or its children are ignored here, so the button's own click handler
        /// can decide whether to open or close.
        /// </summary>
        private void HandleClick()
        {
            List<RaycastResult> outResults = new List<RaycastResult>();
            // Secondary clicks are also tested at the primary pointer's position.
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current)
            {
                position = _inputManager.Screen.Primary.Position
            }, outResults);

            foreach (RaycastResult result in outResults)
            {
                // Go through all raycasts until, we find a button, then we are done.
                if (result.gameObject.transform.IsChildOf(_dropDownButton.transform))
                {
                    return;
                }
            }
            
            Close();
        }
        
        /// <summary>
        /// In controller mode, focus moves back to the button instead of staying on a toggle that
        /// is now hidden.
        /// </summary>
        private void Close()
        {
            _toggleContainer.Active = false;
            _inputManager.Unregister(this);

            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _dropDownButton.FocusOn();
            }
        }
       
        /// <summary>
        /// The Cancel callback is added here and removed again in Close. Focus goes to the first
        /// option only if there is one.
        /// </summary>
        private void Show()
        {
            _toggleContainer.Active = true;
            _inputManager.AddInputCallback(InputLevel.TierFour, InputActions.UI.Cancel, Close);
            if (_toggles.Count > 0)
            {
                _toggles[0].FocusOn();
            }
        }

        private void ToggleContainer()
        {
            if (_toggleContainer.Active)
            {
                Close();
            }
            else
            {
                Show();
            }
        }
        
        List<UIToggle> _toggles = new List<UIToggle>();
    }
}
