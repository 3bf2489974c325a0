// Stand-in for the game engine's UnityEngine API: data passed with UI events.
namespace UnityEngine.EventSystems {
    public abstract class AbstractEventData {
        protected bool m_Used;

        public virtual bool used => m_Used;

        public virtual void Use() {
            m_Used = true;
        }

        public virtual void Reset() {
            m_Used = false;
        }
    }

    public class BaseEventData : AbstractEventData {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) {
            _eventSystem = eventSystem;
        }

        public GameObject selectedObject {
            get => _eventSystem != null ? _eventSystem.currentSelectedGameObject : null;
            set => _eventSystem?.SetSelectedGameObject(value, this);
        }
    }
}
