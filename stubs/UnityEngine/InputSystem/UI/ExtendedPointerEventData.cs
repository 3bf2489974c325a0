// Stand-in for the game engine's input-system API: pointer event data that knows which kind of pointer sent it.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI {
    public class ExtendedPointerEventData : PointerEventData {
        public ExtendedPointerEventData(EventSystem eventSystem) : base(eventSystem) {
        }

        public UIPointerType pointerType { get; set; } = UIPointerType.MouseOrPen;
    }

    public enum UIPointerType {
        MouseOrPen = 1,
    }
}
