// Stand-in for the game engine's UnityEngine API: UI canvas settings (held values).
namespace UnityEngine {
    public sealed class Canvas : Behaviour {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        internal static void RaiseWillRenderCanvases() {
            willRenderCanvases?.Invoke();
        }
    }
}
