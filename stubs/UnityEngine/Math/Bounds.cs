// Stand-in for the game engine's UnityEngine API: axis-aligned 3D box.
using System;

namespace UnityEngine {
    /// <summary>
    /// Stores the centre and the half-size; size, min and max are derived, and setting min or max
    /// recomputes both from the other corner. IntersectRay clips the ray against each axis slab and
    /// reports a distance of 0 when the origin is inside.
    /// </summary>
    [Serializable]
    public struct Bounds : IEquatable<Bounds> {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size {
            get => m_Extents * 2f;
            set => m_Extents = value * 0.5f;
        }

        public Vector3 extents {
            get => m_Extents;
            set => m_Extents = value;
        }

        public Vector3 min {
            get => m_Center - m_Extents;
            set => SetMinMax(value, max);
        }

        public Vector3 max {
            get => m_Center + m_Extents;
            set => SetMinMax(min, value);
        }

        public void SetMinMax(Vector3 min, Vector3 max) {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds) {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount) {
            m_Extents += new Vector3(amount, amount, amount) * 0.5f;
        }

        public bool IntersectRay(Ray ray, out float distance) {
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            Vector3 mn = min;
            Vector3 mx = max;
            for (int i = 0; i < 3; i++) {
                float o = ray.origin[i];
                float d = ray.direction[i];
                if (Math.Abs(d) < 1E-08f) {
                    if (o < mn[i] || o > mx[i]) {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (mn[i] - o) / d;
                float t2 = (mx[i] - o) / d;
                if (t1 > t2) {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) {
                    distance = 0f;
                    return false;
                }
            }
            if (tMax < 0f) {
                distance = 0f;
                return false;
            }
            distance = tMin < 0f ? 0f : tMin;
            return true;
        }

        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Center, m_Extents);
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
    }
}
