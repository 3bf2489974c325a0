// Stand-in for the game engine's UnityEngine API: UI mask component (clips nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Mask : UIBehaviour {
    }
}
