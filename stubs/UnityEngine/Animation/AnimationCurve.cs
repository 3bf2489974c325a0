// Stand-in for the game engine's UnityEngine API: a curve of keyframes evaluated with cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public class AnimationCurve {
        [SerializeField] private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() {
        }

        public AnimationCurve(params Keyframe[] keys) {
            m_Keys.AddRange(keys);
            Sort();
        }

        public Keyframe[] keys {
            get => m_Keys.ToArray();
            set {
                m_Keys = new List<Keyframe>(value);
                Sort();
            }
        }

        public int length => m_Keys.Count;

        public Keyframe this[int index] => m_Keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            if (timeStart == timeEnd) {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));

        public int AddKey(Keyframe key) {
            for (int i = 0; i < m_Keys.Count; i++) {
                if (m_Keys[i].time == key.time) {
                    return -1;
                }
            }
            m_Keys.Add(key);
            Sort();
            return m_Keys.IndexOf(key);
        }

        // Adds a key with smooth tangents computed from its neighbours.
        public int AddKey(float time, float value) {
            int index = AddKey(new Keyframe(time, value));
            if (index >= 0) {
                SmoothTangents(index);
                if (index > 0) {
                    SmoothTangents(index - 1);
                }
                if (index < m_Keys.Count - 1) {
                    SmoothTangents(index + 1);
                }
            }
            return index;
        }

        private void SmoothTangents(int index) {
            Keyframe k = m_Keys[index];
            float tangent = 0f;
            if (index > 0 && index < m_Keys.Count - 1) {
                Keyframe prev = m_Keys[index - 1];
                Keyframe next = m_Keys[index + 1];
                float dt = next.time - prev.time;
                tangent = dt != 0f ? (next.value - prev.value) / dt : 0f;
            } else if (m_Keys.Count > 1) {
                Keyframe other = index == 0 ? m_Keys[1] : m_Keys[index - 1];
                float dt = other.time - k.time;
                tangent = dt != 0f ? (other.value - k.value) / dt : 0f;
            }
            k.inTangent = tangent;
            k.outTangent = tangent;
            m_Keys[index] = k;
        }

        private void Sort() {
            m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time) {
            int count = m_Keys.Count;
            if (count == 0) {
                return 0f;
            }
            if (count == 1) {
                return m_Keys[0].value;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[count - 1];
            // Outside the key range the end value is always held, since this stub has no
            // preWrapMode or postWrapMode, unlike Unity, whose curves can also loop or ping-pong
            // there.
            if (time <= first.time) {
                return first.value;
            }
            if (time >= last.time) {
                return last.value;
            }
            int hi = 1;
            while (hi < count - 1 && m_Keys[hi].time < time) {
                hi++;
            }
            Keyframe k0 = m_Keys[hi - 1];
            Keyframe k1 = m_Keys[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f) {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
