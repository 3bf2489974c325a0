// Stand-in for the game engine's UnityEngine API: UI canvas settings (held values).
namespace UnityEngine {
    public sealed class Canvas : Behaviour {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Camera worldCamera { get; set; }

        public float planeDistance { get; set; } = 100f;

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool overrideSorting { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool pixelPerfect { get; set; }

        public bool isRootCanvas {
            get {
                for (Transform t = transform.parent; t != null; t = t.parent) {
                    if (t.GetComponent<Canvas>() != null) {
                        return false;
                    }
                }
                return true;
            }
        }

        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) {
                        root = c;
                    }
                }
                return root;
            }
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public static void ForceUpdateCanvases() {
            willRenderCanvases?.Invoke();
        }
    }

    public enum RenderMode {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }
}
