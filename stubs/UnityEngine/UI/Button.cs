// Stand-in for the game engine's UnityEngine API: a clickable UI button.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
    }
}
