// Stand-in for the game engine's UnityEngine API: 2D integer rectangle.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public struct RectInt : IEquatable<RectInt> {
        [SerializeField] private int m_XMin;
        [SerializeField] private int m_YMin;
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public RectInt(int xMin, int yMin, int width, int height) {
            m_XMin = xMin;
            m_YMin = yMin;
            m_Width = width;
            m_Height = height;
        }

        public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) {
        }

        public int x {
            get => m_XMin;
            set => m_XMin = value;
        }

        public int y {
            get => m_YMin;
            set => m_YMin = value;
        }

        public int width {
            get => m_Width;
            set => m_Width = value;
        }

        public int height {
            get => m_Height;
            set => m_Height = value;
        }

        public int xMin {
            get => Math.Min(m_XMin, m_XMin + m_Width);
            set {
                int oldMax = xMax;
                m_XMin = value;
                m_Width = oldMax - m_XMin;
            }
        }

        public int yMin {
            get => Math.Min(m_YMin, m_YMin + m_Height);
            set {
                int oldMax = yMax;
                m_YMin = value;
                m_Height = oldMax - m_YMin;
            }
        }

        public int xMax {
            get => Math.Max(m_XMin, m_XMin + m_Width);
            set => m_Width = value - m_XMin;
        }

        public int yMax {
            get => Math.Max(m_YMin, m_YMin + m_Height);
            set => m_Height = value - m_YMin;
        }

        public Vector2Int position {
            get => new Vector2Int(m_XMin, m_YMin);
            set {
                m_XMin = value.x;
                m_YMin = value.y;
            }
        }

        public Vector2Int size {
            get => new Vector2Int(m_Width, m_Height);
            set {
                m_Width = value.x;
                m_Height = value.y;
            }
        }

        public Vector2Int min => new Vector2Int(xMin, yMin);
        public Vector2Int max => new Vector2Int(xMax, yMax);
        public Vector2 center => new Vector2(x + m_Width / 2f, y + m_Height / 2f);

        public bool Contains(Vector2Int position) =>
            position.x >= xMin && position.y >= yMin && position.x < xMax && position.y < yMax;

        public bool Overlaps(RectInt other) =>
            other.xMin < xMax && other.xMax > xMin && other.yMin < yMax && other.yMax > yMin;

        public static bool operator ==(RectInt lhs, RectInt rhs) => lhs.Equals(rhs);
        public static bool operator !=(RectInt lhs, RectInt rhs) => !lhs.Equals(rhs);

        public bool Equals(RectInt other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
        public override bool Equals(object other) => other is RectInt r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";

        public struct PositionEnumerator : IEnumerator<Vector2Int> {
            private readonly Vector2Int _min;
            private readonly Vector2Int _max;
            private Vector2Int _current;

            public Vector2Int Current => _current;
            object IEnumerator.Current => _current;

            public PositionEnumerator GetEnumerator() => this;

            public bool MoveNext() {
                if (_current.y >= _max.y) {
                    return false;
                }
                int nx = _current.x + 1;
                int ny = _current.y;
                if (nx >= _max.x) {
                    nx = _min.x;
                    ny++;
                    if (ny >= _max.y) {
                        _current = new Vector2Int(nx, ny);
                        return false;
                    }
                }
                _current = new Vector2Int(nx, ny);
                return _min.x < _max.x;
            }

            public void Reset() {
                _current = new Vector2Int(_min.x - 1, _min.y);
            }

            public void Dispose() {
            }
        }
    }
}
