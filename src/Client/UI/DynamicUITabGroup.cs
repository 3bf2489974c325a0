/*
 * Keeps a list of UIButton tabs, moves them under a layout container, and sends their clicks on to
 * switch the current tab index. A switch stores the index and notifies OnSwitchedTab. It then
 * starts a coroutine that waits for two end-of-frame points before it moves a marker onto the
 * chosen tab and fades the marker in with DOTween. OnEnable applies the current tab again, so the
 * marker is placed again when the object comes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class DynamicUITabGroup : MonoBehaviour
    {
        [SerializeField] private RectTransform _tabMarker;
        [SerializeField] private CanvasGroup _tabMarkerCanvas;
        [SerializeField] private RectTransform _buttonLayoutGroup;
        [SerializeField] private bool _addChildrenOnAwake;
        
        private int _currentTab = 0;
        private List<UIButton> _tabs = new List<UIButton>();
        private Coroutine _hackLayoutWorkaroundCoroutine = null;
        
        public Action<int> OnSwitchedTab;
        public int CurrentTab => _currentTab;
        public int Count => _tabs.Count;

        private void Awake()
        {
            if (_addChildrenOnAwake)
            {
                // GetComponentsInChildren without includeInactive finds only buttons on active
                // objects, and it also finds a button on this object itself.
                foreach(var tab in GetComponentsInChildren<UIButton>())
                {
                    AddTab(tab);
                }
            }
        }

        public void AddTab(UIButton button)
        {
            button.transform.SetParent(_buttonLayoutGroup);
            button.OnClickedSelf += HandleButtonClicked;
            _tabs.Add(button);
        }

        public void RemoveAllTabs()
        {
            foreach(var v in _tabs)
            {
                v.OnClickedSelf -= HandleButtonClicked;
                Destroy(v.gameObject);
            }

            _tabs.Clear();
        }

        void OnEnable()
        {
            // Guards the empty list: when there are no tabs, or fewer tabs than the stored index,
            // nothing is forced.
            if (_tabs.Count > _currentTab)
            {
                SetActiveTab(_currentTab, true);
            }
        }

        void OnDestroy()
        {
            foreach(var v in _tabs)
            {
                v.OnClickedSelf -= HandleButtonClicked;
            }
        }
        
        public void SetActiveTab(int tabIndex)
        {
            SetActiveTab(tabIndex, false);
        }
        
        void SetActiveTab(int tabIndex, bool force)
        {
            // Selecting the current tab again is ignored unless forced, as OnEnable does.
            if (!force && _currentTab == tabIndex)
            {
                return;
            }

            var tab = _tabs[tabIndex];
            // Set before OnSwitchedTab fires, so listeners that read CurrentTab see the new index.
            _currentTab = tabIndex;
            
            OnSwitchedTab?.Invoke(tabIndex);
            // Stopping any pending routine means only the latest switch places the marker.
            if (_hackLayoutWorkaroundCoroutine != null)
            {
                StopCoroutine(_hackLayoutWorkaroundCoroutine);
            }
            _hackLayoutWorkaroundCoroutine = StartCoroutine(_HackLayoutUpdateRoutine());
            
            
            IEnumerator _HackLayoutUpdateRoutine() //HORRIBLE HACK TO FIX LAYOUT UPDATE ISSUES
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                // Copies the tab's localPosition directly, so the marker lines up only when both
                // are measured in matching parent space.
                _tabMarker.localPosition = tab.MonoTransform.localPosition;
                _tabMarkerCanvas.DOFade(1, .2f);
                _hackLayoutWorkaroundCoroutine = null;
            }

        }

        void HandleButtonClicked(IUIButton button)
        {
            SetActiveTab(IndexOfTab(button));
        }

        int IndexOfTab(IUIButton tab)
        {
            for (int i = 0; i < _tabs.Count; ++i)
            {
                var t = _tabs[i];
                
                // as yields null for other IUIButton implementations, so only UIButton instances
                // can match.
                if (tab as UIButton == t)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
