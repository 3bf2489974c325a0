// Stand-in for the game engine's UnityEngine API: a UI slider holding a clamped value with a value-changed event.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class Slider : Selectable {
        [Serializable]
        public class SliderEvent : UnityEvent<float> {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float minValue {
            get => m_MinValue;
            set {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue {
            get => m_MaxValue;
            set {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers {
            get => m_WholeNumbers;
            set {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) {
            Set(input, false);
        }

        private float Clamp(float input) {
            // Orders the bounds first; Unity's Slider clamps to minValue and maxValue as given, so
            // with min 1, max 0 and input 0.5 Unity yields 1 and this stub yields 0.5.
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback) {
            float newValue = Clamp(input);
            if (m_Value == newValue) {
                return;
            }
            m_Value = newValue;
            if (sendCallback) {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }
}
