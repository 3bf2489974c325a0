/*
 * Groups the child toggles, optionally as radio buttons, and reports which toggle changed through
 * OnToggleValueUpdated. The toggles are gathered from the children either in Awake or on the first
 * SetActiveToggle, and each starts switched off without notifying. _currentToggleIndex follows
 * both direct selection and toggle changes, so SetToggleByDirection steps from whichever toggle
 * was used last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class UIToggleGroup : MonoBehaviour
    {
        [Tooltip("This enables radio button mode, only allowing toggles to be enabled one at a time")]
        [SerializeField] 
        bool _useExclusiveToggles = false;
        
        public Action<int> OnToggleValueUpdated;
        
        int _currentToggleIndex = 0;

        List<UIToggle> _toggles = new List<UIToggle>();
        
        void Awake()
        {
            if (_toggles.Count == 0) GetToggles();
        }

        /// <summary>
        /// Children are searched once. Toggles added under the object later are not picked up.
        /// </summary>
        void GetToggles()
        {
            foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>())
            {
                AddToggle(toggle);
            }
        }

        private void AddToggle(UIToggle toggle)
        {
            toggle.OnToggleValueChangedSelf += HandleToggleChanged;
            _toggles.Add(toggle);
            toggle.SetToggleWithoutNotify(false);
        }

        void OnDestroy()
        {
            foreach (var toggle in _toggles)
            {
                toggle.OnToggleValueChangedSelf -= HandleToggleChanged;
            }
        }

        /// <summary>
        /// Sets the chosen toggle to on through its ToggleValue, which takes an index into the
        /// gathered list. An index outside that list throws.
        /// </summary>
        public void SetActiveToggle(int toggleIndex)
        {
            if (_toggles.Count == 0)
            {
                GetToggles();
            }
            
            _currentToggleIndex = toggleIndex;
            _toggles[toggleIndex].ToggleValue = true;
        }
        
        /// <summary>
        /// Moves by the given amount and clamps to the list's ends. For example, with 3 toggles at
        /// index 2, +1 gives 3, which clamps back to 2 and selects the same toggle again.
        /// </summary>
        public void SetToggleByDirection(int direction)
        {
            if (direction == 0) return;
            _currentToggleIndex += direction;
            _currentToggleIndex = Mathf.Clamp(_currentToggleIndex, 0, _toggles.Count - 1);
            SetActiveToggle(_currentToggleIndex);
        }
        
        void HandleToggleChanged(UIToggle updatedToggle)
        {
            if (_useExclusiveToggles == true)
            {
                foreach (UIToggle toggle in _toggles)
                {
                    // Uses the set-without-notify path so that changing the others does not feed
                    // back into this handler.
                    toggle.SetToggleWithoutNotify(toggle == updatedToggle);
                }
            }
            
            _currentToggleIndex = IndexOfToggle(updatedToggle);
            OnToggleValueUpdated?.Invoke(_currentToggleIndex);
        }

        /// <summary>
        /// Compares by reference and returns -1 when the toggle is not in the group.
        /// </summary>
        int IndexOfToggle(UIToggle toggle)
        {
            for (int i = 0; i < _toggles.Count; i++)
            {
                UIToggle checkToggle = _toggles[i];
                if (toggle == checkToggle)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
