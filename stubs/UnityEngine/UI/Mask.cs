// Stand-in for the game engine's UnityEngine API: clips children to this graphic (held values).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Mask : UIBehaviour {
        public bool showMaskGraphic { get; set; } = true;

        public Graphic graphic => GetComponent<Graphic>();

        public RectTransform rectTransform => transform as RectTransform;
    }
}
