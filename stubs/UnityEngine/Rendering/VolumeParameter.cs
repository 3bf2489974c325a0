// Stand-in for the game engine's UnityEngine API: an overridable value of a VolumeComponent.
using System;

namespace UnityEngine.Rendering {
    /// <summary>
    /// The override flag is stored but has no accessor, unlike the overrideState property of
    /// Unity's volume parameters.
    /// </summary>
    [Serializable]
    public class VolumeParameter<T> {
        [SerializeField] private T m_Value;
        [SerializeField] private bool m_OverrideState;

        public VolumeParameter(T value, bool overrideState) {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value {
            get => m_Value;
            set => m_Value = value;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float> {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) {
        }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) {
            this.min = min;
        }

        public override float value {
            get => base.value;
            set => base.value = Math.Max(value, min);
        }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) {
            this.min = min;
            this.max = max;
        }

        public override float value {
            get => base.value;
            set => base.value = Mathf.Clamp(value, min, max);
        }
    }
}
