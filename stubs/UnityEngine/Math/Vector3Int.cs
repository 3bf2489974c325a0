// Stand-in for the game engine's UnityEngine API: 3D integer vector.
using System;

namespace UnityEngine {
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int> {
        [SerializeField] private int m_X;
        [SerializeField] private int m_Y;
        [SerializeField] private int m_Z;

        public Vector3Int(int x, int y, int z) {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        public int x {
            get => m_X;
            set => m_X = value;
        }

        public int y {
            get => m_Y;
            set => m_Y = value;
        }

        public int z {
            get => m_Z;
            set => m_Z = value;
        }

        public static Vector3Int zero => new Vector3Int(0, 0, 0);
        public static Vector3Int one => new Vector3Int(1, 1, 1);

        public float magnitude => (float)Math.Sqrt(m_X * m_X + m_Y * m_Y + m_Z * m_Z);

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3Int operator *(Vector3Int a, int b) => new Vector3Int(a.x * b, a.y * b, a.z * b);
        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) => !(lhs == rhs);
        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);
        public static explicit operator Vector2Int(Vector3Int v) => new Vector2Int(v.x, v.y);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object other) => other is Vector3Int v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(m_X, m_Y, m_Z);
        public override string ToString() => "(" + m_X + ", " + m_Y + ", " + m_Z + ")";
    }
}
