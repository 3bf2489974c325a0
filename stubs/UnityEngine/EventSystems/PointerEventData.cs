// Stand-in for the game engine's UnityEngine API: pointer event data.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public class PointerEventData : BaseEventData {
        public enum InputButton {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public enum FramePressState {
            Pressed = 0,
            Released = 1,
            PressedAndReleased = 2,
            NotChanged = 3
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
        }

        public InputButton button { get; set; }

        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public Vector2 scrollDelta { get; set; }

        public int clickCount { get; set; }

        public float clickTime { get; set; }

        public bool eligibleForClick { get; set; }

        public bool dragging { get; set; }

        public bool useDragThreshold { get; set; } = true;

        public GameObject pointerEnter { get; set; }

        public GameObject pointerPress { get; set; }

        public GameObject rawPointerPress { get; set; }

        public GameObject pointerDrag { get; set; }

        public GameObject pointerClick { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public RaycastResult pointerPressRaycast { get; set; }

        public List<GameObject> hovered { get; } = new List<GameObject>();

        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;

        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }
}
