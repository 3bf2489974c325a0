/*
 * Runs a row of tabs in which each button shows its own container, hides the others, recolours the
 * button text and moves a shared marker under the chosen button. Selection can come from a click
 * on a tab button, from the SwitchTab input axis while the component is enabled, or from setting
 * CurrentTab. All of these go through one selection routine that can run silently, without the
 * click sound and without OnSwitchedTab. Tab buttons can be hidden; stepping through tabs with the
 * input axis skips them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UITabGroup : MonoBehaviour
    {
        [Serializable]
        public struct Tab
        {
            public UIButton Button;
            public GameObject Container;
            public Image HoverImage;
        }
        
        [SerializeField]
        private List<Tab> _tabs;
        [SerializeField]
        private RectTransform _tabMarker;
        [SerializeField]
        private Color _activeButtonTextColor;
        [SerializeField]
        private Color _inactiveButtonTextColor;
        [SerializeField]
        private Color _hoverButtonTextColor;
        [SerializeField] 
        private InputLevel _inputLevel;

        [Inject]
        private ISoundManager _soundManager;
        
        [Inject]
        private IInputManager _inputManager;
        
        private int _currentTab;
        /// <summary>
        /// Setting the index while the object is inactive only stores it; OnEnable applies it
        /// silently later. An index beyond the list throws when it is applied.
        /// </summary>
        public int CurrentTab 
        {
            get => _currentTab;
            set
            {
                _currentTab = value;
                if (gameObject.activeInHierarchy)
                {
                    HandleButtonClicked(_tabs[CurrentTab].Button, true);
                }
            }
        }
        
        public Action<int> OnSwitchedTab;

        private void Start()
        {
            foreach (Tab tab in _tabs)
            {
                tab.Button.OnClickedSelf += HandleButtonClicked;
                tab.Button.OnHoverEnter += HandleButtonHoverEnter;
                tab.Button.OnHoverExit += HandleButtonHoverExit;
            }

            // Unity runs OnEnable before Start, so this repeats the silent selection, now with the
            // button events wired.
            HandleButtonClicked(_tabs[CurrentTab].Button, true);
        }

        public void ShowAllTabs()
        {
            foreach (Tab tab in _tabs)
            {
                tab.Button.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides a tab's button and its content but does not change the current tab. An index at or
        /// past the end logs an error; a negative index is not checked.
        /// </summary>
        public void DisableTab(int tabIndex)
        {
            if (_tabs.Count <= tabIndex)
            {
                Debug.LogError($"Tried to disable out of range tab index {tabIndex}");
                return;
            }

            _tabs[tabIndex].Button.gameObject.SetActive(false);
            if (_tabs[tabIndex].Container != null)
            {
                _tabs[tabIndex].Container.SetActive(false);
            }
        }

        /// <summary>
        /// Searches from the neighbouring tab in the given direction for the first button that is
        /// active in the hierarchy. For example, from tab 1 going +1 with tab 2 hidden and tab 3
        /// shown, tab 3 is selected. If no active tab is found, nothing changes. Only the sign of
        /// direction picks the search direction, but the whole value sets where the search starts.
        /// </summary>
        public void HandleTabDirection(int direction)
        {
            if(direction > 0)
            {
                for(int i = (_currentTab + direction); i < _tabs.Count; ++i)
                {
                    if(_tabs[i].Button.gameObject.activeInHierarchy)
                    {
                        HandleButtonClicked(_tabs[i].Button);
                        break;
                    }
                }
            }
            else if (direction < 0)
            {
                for (int i = (_currentTab + direction); i >= 0; --i)
                {
                    if (_tabs[i].Button.gameObject.activeInHierarchy)
                    {
                        HandleButtonClicked(_tabs[i].Button);
                        break;
                    }
                }
            }
        }
        
        private void OnEnable()
        {
            HandleButtonClicked(_tabs[CurrentTab].Button, true);
            // Registered while enabled and removed in OnDisable.
            _inputManager.AddInputCallback(_inputLevel, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleTabDirection));
        }
        
        private void OnDisable()
        {
            _inputManager.Unregister(this);
        }
        
        /// <summary>
        /// Hover colours and fades apply only to tabs that are not selected, so the selected tab
        /// keeps its active colour.
        /// </summary>
        private void HandleButtonHoverExit(IUIButton button)
        {
            int tabIndex = _tabs.FindIndex(x => x.Button == (UIButton)button);
            if (tabIndex != _currentTab)
            {
                button.TextColor = _inactiveButtonTextColor;
                Image hoverImage = _tabs[tabIndex].HoverImage;
                if (hoverImage != null)
                {
                    hoverImage.DOFade(0, 0.2f);
                }
            }
        }

        private void HandleButtonHoverEnter(IUIButton button)
        {
            int tabIndex = _tabs.FindIndex(x => x.Button == (UIButton)button);
            if (tabIndex != _currentTab)
            {
                button.TextColor = _hoverButtonTextColor;
                Image hoverImage = _tabs[tabIndex].HoverImage;
                if (hoverImage != null)
                {
                    hoverImage.DOFade(1, 0.2f);
                }
            }
        }
        
        /// <summary>
        /// Single-argument overload matching the button events, so that user clicks always make a
        /// sound and notify.
        /// </summary>
        private void HandleButtonClicked(IUIButton button)
        {
            HandleButtonClicked(button, false);
        }

        /// <summary>
        /// Marks the matching tab as current, shows only its container and sets every button's
        /// colour. Hover images on the other tabs fade out. When silent, the click sound and
        /// OnSwitchedTab are both skipped. A button that matches no tab leaves the current index
        /// unchanged but hides every container.
        /// </summary>
        private void HandleButtonClicked(IUIButton button, bool silentClick = false)
        {
            if (!silentClick)
            {
                _soundManager.PostEvent("Common_DefaultClick");
            }
            for (int i = 0; i < _tabs.Count; i++)
            {
                Tab tab = _tabs[i];
                bool isActive = tab.Button == (UIButton)button;
                if (isActive)
                {
                    _currentTab = i;
                    if (!silentClick)
                    {
                        OnSwitchedTab?.SafeInvoke(i);
                    }
                }
                else
                {
                    Image hoverImage = tab.HoverImage;
                    if (hoverImage != null)
                    {
                        hoverImage.DOFade(0, 0.2f);
                    }
                }
                if (tab.Container != null)
                {
                    tab.Container.SetActive(isActive);
                }
                tab.Button.TextColor = isActive ? _activeButtonTextColor : _inactiveButtonTextColor;
            }
            StartCoroutine(MoveToButton(button));
        }

        /// <summary>
        /// Reads the button's position only after two frames have ended, so the marker moves to
        /// where the button sits at that point. DOKill stops any marker tween still running, so
        /// switching quickly does not stack several moves.
        /// </summary>
        private IEnumerator MoveToButton(IUIButton button)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _tabMarker.DOKill();
            _tabMarker.DOLocalMove(button.MonoTransform.localPosition, 0.1f).SetEase(Ease.OutQuad);
        }

        private void OnDestroy()
        {
            foreach (Tab tab in _tabs)
            {
                tab.Button.OnClickedSelf -= HandleButtonClicked;
                tab.Button.OnHoverEnter -= HandleButtonHoverEnter;
                tab.Button.OnHoverExit -= HandleButtonHoverExit;
            }
        }
    }
}
