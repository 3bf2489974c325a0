// Stand-in for the game engine's UnityEngine API: camera frustum planes and box tests.
using System;

namespace UnityEngine {
    public static class GeometryUtility {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) {
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
        }

        /// <summary>
        /// No length check here: a shorter array throws IndexOutOfRangeException and a longer one
        /// is accepted, whereas Unity rejects any array not of length six.
        /// </summary>
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes) {
            Vector4 r0 = m.GetRow(0);
            Vector4 r1 = m.GetRow(1);
            Vector4 r2 = m.GetRow(2);
            Vector4 r3 = m.GetRow(3);
            planes[0] = Make(r3 + r0);
            planes[1] = Make(r3 - r0);
            planes[2] = Make(r3 + r1);
            planes[3] = Make(r3 - r1);
            planes[4] = Make(r3 + r2);
            planes[5] = Make(r3 - r2);
        }

        private static Plane Make(Vector4 v) {
            var normal = new Vector3(v.x, v.y, v.z);
            float length = normal.magnitude;
            if (length < 1E-08f) {
                return new Plane(Vector3.up, 0f);
            }
            return new Plane(normal / length, v.w / length);
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane p in planes) {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) < -r) {
                    return false;
                }
            }
            return true;
        }
    }
}
