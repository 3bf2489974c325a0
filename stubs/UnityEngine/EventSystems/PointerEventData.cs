// Stand-in for the game engine's UnityEngine API: pointer event data.

namespace UnityEngine.EventSystems {
    public class PointerEventData : BaseEventData {
        public enum InputButton {
            Left = 0,
            Right = 1,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }
    }
}
