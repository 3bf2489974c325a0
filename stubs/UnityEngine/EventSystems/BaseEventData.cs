// Stand-in for the game engine's UnityEngine API: data passed with UI events.
namespace UnityEngine.EventSystems {
    public abstract class AbstractEventData {
    }

    public class BaseEventData : AbstractEventData {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) {
            _eventSystem = eventSystem;
        }
    }
}
