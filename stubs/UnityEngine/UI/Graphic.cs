// Stand-in for the game engine's UnityEngine API: base of UI visuals; holds colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material {
            // Gives null when no material is set in this stub, unlike Unity, which falls back to
            // the graphic's default material.
            get => m_Material;
            set => m_Material = value;
        }

        public virtual bool raycastTarget {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetNativeSize() {
        }
    }
}
