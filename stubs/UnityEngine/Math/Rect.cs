// Stand-in for the game engine's UnityEngine API: 2D float rectangle.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Rect : IEquatable<Rect> {
        [SerializeField] private float m_XMin;
        [SerializeField] private float m_YMin;
        [SerializeField] private float m_Width;
        [SerializeField] private float m_Height;

        public Rect(float x, float y, float width, float height) {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x {
            get => m_XMin;
            set => m_XMin = value;
        }

        public float y {
            get => m_YMin;
            set => m_YMin = value;
        }

        public float width {
            get => m_Width;
            set => m_Width = value;
        }

        public float height {
            get => m_Height;
            set => m_Height = value;
        }

        public Vector2 size {
            get => new Vector2(m_Width, m_Height);
            set {
                m_Width = value.x;
                m_Height = value.y;
            }
        }

        public float xMin {
            get => m_XMin;
            set {
                float oldMax = xMax;
                m_XMin = value;
                m_Width = oldMax - m_XMin;
            }
        }

        public float yMin {
            get => m_YMin;
            set {
                float oldMax = yMax;
                m_YMin = value;
                m_Height = oldMax - m_YMin;
            }
        }

        public float xMax {
            get => m_Width + m_XMin;
            set => m_Width = value - m_XMin;
        }

        public float yMax {
            get => m_Height + m_YMin;
            set => m_Height = value - m_YMin;
        }

        /// <summary>
        /// This stub defines no == or != operator, unlike Unity's Rect, which has both and compares
        /// the four fields exactly.
        /// </summary>
        public bool Equals(Rect other) => m_XMin.Equals(other.m_XMin) && m_YMin.Equals(other.m_YMin) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
