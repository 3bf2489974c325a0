// Stand-in for the game engine's UnityEngine API: navigation event data.
namespace UnityEngine.EventSystems {
    public class AxisEventData : BaseEventData {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) {
        }

        public MoveDirection moveDir { get; set; }
    }
}
