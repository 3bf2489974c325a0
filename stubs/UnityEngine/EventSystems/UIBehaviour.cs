// Stand-in for the game engine's UnityEngine API: base of UI components.
namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
