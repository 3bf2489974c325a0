// Stand-in for the game engine's UnityEngine API: explicit layout sizes for a UI element (-1 means unset).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        /// <summary>
        /// Setters only store the value; Unity's setters also mark the layout for rebuild when the
        /// value changes.
        /// </summary>
        public virtual bool ignoreLayout {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }

        public virtual float minWidth {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public virtual float minHeight {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }

        public virtual float preferredWidth {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public virtual float preferredHeight {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }

        public virtual int layoutPriority {
            get => m_LayoutPriority;
            set => m_LayoutPriority = value;
        }
    }
}
