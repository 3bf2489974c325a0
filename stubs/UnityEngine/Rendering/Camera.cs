// Stand-in for the game engine's UnityEngine API: a camera with real projection math (perspective or orthographic).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        private static readonly List<Camera> _all = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public RenderTexture targetTexture { get; set; }

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// With a target texture the viewport rect is ignored, unlike Unity, which scales the
        /// texture size by rect; pixelHeight below does the same.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Mathf.RoundToInt(Screen.width * rect.width);

        public int pixelHeight => targetTexture != null ? targetTexture.height : Mathf.RoundToInt(Screen.height * rect.height);

        public float aspect {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        private float? _aspect;

        public static Camera main {
            get {
                foreach (Camera c in _all) {
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") {
                        return c;
                    }
                }
                return null;
            }
        }

        internal override void OnAttached() {
            _all.Add(this);
        }

        internal override void OnBeforeDestroy() {
            _all.Remove(this);
            base.OnBeforeDestroy();
        }

        public Matrix4x4 worldToCameraMatrix {
            get {
                // Camera space looks down -z, as in the engine.
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f));
                return m.inverse;
            }
        }

        public Matrix4x4 projectionMatrix {
            get {
                var m = new Matrix4x4();
                float n = nearClipPlane;
                float f = farClipPlane;
                if (orthographic) {
                    float h = orthographicSize;
                    float w = h * aspect;
                    m.m00 = 1f / w;
                    m.m11 = 1f / h;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                } else {
                    float t = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = t / aspect;
                    m.m11 = t;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = Math.Abs(clip.w) > 1E-08f ? clip.w : 1f;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -cam.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            // No pixel-rect offset is added for a camera whose rect does not start at the origin,
            // unlike Unity's screen points; ScreenToViewportPoint likewise never subtracts it.
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float z = position.z;
            float nx = position.x * 2f - 1f;
            float ny = position.y * 2f - 1f;
            Vector3 local;
            if (orthographic) {
                local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            } else {
                float halfHeight = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * z;
                local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, z);
            }
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z));

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z);

        public Ray ViewportPointToRay(Vector3 position) {
            if (orthographic) {
                Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            // The ray starts at the camera position, unlike Unity, whose perspective rays start on
            // the near clip plane, so hit distances here are longer by that stretch.
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(transform.position, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
