// Stand-in for the game engine's UnityEngine API: base of layout groups that size and place child rects.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        private Vector2 _totalMin;
        private Vector2 _totalPreferred;

        public RectOffset padding {
            get => m_Padding;
            set => m_Padding = value;
        }

        public virtual float minWidth => _totalMin.x;
        public virtual float preferredWidth => _totalPreferred.x;
        public virtual float minHeight => _totalMin.y;
        public virtual float preferredHeight => _totalPreferred.y;
        public virtual int layoutPriority => 0;
    }
}
