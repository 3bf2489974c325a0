// Stand-in for the game engine's UnityEngine API: an on/off UI toggle with a value-changed event.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback) {
            if (m_IsOn == value) {
                return;
            }
            m_IsOn = value;
            // Unity also checks that the group is active and enabled, and refreshes the toggle's
            // graphic; neither happens here.
            if (m_Group != null && IsActive()) {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        internal override void OnBehaviourEnabled() {
            base.OnBehaviourEnabled();
            if (m_Group != null) {
                m_Group.RegisterToggle(this);
            }
        }

        internal override void OnBehaviourDisabled() {
            if (m_Group != null) {
                m_Group.UnregisterToggle(this);
            }
            base.OnBehaviourDisabled();
        }
    }
}
