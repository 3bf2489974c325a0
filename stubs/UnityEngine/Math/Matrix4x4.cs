// Stand-in for the game engine's UnityEngine API: 4x4 transformation matrix (column-major fields mRC).
using System;

namespace UnityEngine {
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4> {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column] {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index] {
            get {
                switch (index) {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set {
                switch (index) {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
            Vector3 x = q * Vector3.right;
            Vector3 y = q * Vector3.up;
            Vector3 z = q * Vector3.forward;
            var m = new Matrix4x4();
            m.m00 = x.x * s.x;
            m.m10 = x.y * s.x;
            m.m20 = x.z * s.x;
            m.m01 = y.x * s.y;
            m.m11 = y.y * s.y;
            m.m21 = y.z * s.y;
            m.m02 = z.x * s.z;
            m.m12 = z.y * s.z;
            m.m22 = z.z * s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        public Vector3 MultiplyPoint(Vector3 p) {
            float x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
            float y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
            float z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            // If w comes out zero, this stub leaves x, y and z unscaled, while Unity's
            // MultiplyPoint divides by w without a check and so gives infinite or NaN components.
            w = w != 0f ? 1f / w : 1f;
            return new Vector3(x * w, y * w, z * w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) =>
            new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);

        public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

        public Matrix4x4 inverse {
            get {
                // Gauss-Jordan on a row-major copy.
                var m = new double[4, 8];
                for (int r = 0; r < 4; r++) {
                    for (int c = 0; c < 4; c++) {
                        m[r, c] = this[r, c];
                    }
                    m[r, r + 4] = 1.0;
                }
                for (int col = 0; col < 4; col++) {
                    int pivotRow = col;
                    for (int r = col + 1; r < 4; r++) {
                        if (Math.Abs(m[r, col]) > Math.Abs(m[pivotRow, col])) {
                            pivotRow = r;
                        }
                    }
                    if (Math.Abs(m[pivotRow, col]) < 1e-12) {
                        return zero;
                    }
                    if (pivotRow != col) {
                        for (int c = 0; c < 8; c++) {
                            double t = m[col, c];
                            m[col, c] = m[pivotRow, c];
                            m[pivotRow, c] = t;
                        }
                    }
                    double div = m[col, col];
                    for (int c = 0; c < 8; c++) {
                        m[col, c] /= div;
                    }
                    for (int r = 0; r < 4; r++) {
                        if (r == col) {
                            continue;
                        }
                        double f = m[r, col];
                        if (f == 0.0) {
                            continue;
                        }
                        for (int c = 0; c < 8; c++) {
                            m[r, c] -= f * m[col, c];
                        }
                    }
                }
                var result = new Matrix4x4();
                for (int r = 0; r < 4; r++) {
                    for (int c = 0; c < 4; c++) {
                        result[r, c] = (float)m[r, c + 4];
                    }
                }
                return result;
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) {
            var r = new Matrix4x4();
            for (int row = 0; row < 4; row++) {
                for (int col = 0; col < 4; col++) {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) {
                        sum += lhs[row, k] * rhs[k, col];
                    }
                    r[row, col] = sum;
                }
            }
            return r;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 v) =>
            new Vector4(
                lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
                lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
                lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
                lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);

        public bool Equals(Matrix4x4 other) {
            for (int i = 0; i < 16; i++) {
                if (!this[i].Equals(other[i])) {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);

        public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
    }
}
