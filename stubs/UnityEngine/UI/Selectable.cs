// Stand-in for the game engine's UnityEngine API: a UI element that can be selected, hovered, pressed and navigated.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
        // Lets another component decide where navigation goes; returning false falls back to normal navigation.
        public delegate bool NavigationOverride(MoveDirection move, ref Selectable found);

        private static readonly List<Selectable> _selectables = new List<Selectable>();

        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private bool m_Interactable = true;

        private bool _isPointerInside;
        private bool _isPointerDown;
        private bool _hasSelection;

        public NavigationOverride overrideOnNavigate { get; set; }

        // Automatic navigation only moves between selectables of the same group.
        public int navigationGroup { get; set; }

        // When set, the visual state is forced to this value (e.g. 2 = pressed).
        public int? forceSelectionState { get; set; }

        public ColorBlock colors {
            get => m_Colors;
            set => m_Colors = value;
        }

        public SpriteState spriteState {
            get => m_SpriteState;
            set => m_SpriteState = value;
        }

        public bool interactable {
            get => m_Interactable;
            // Unity's setter also refreshes the visual state when the flag changes; here only the
            // deselect step runs.
            set {
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public virtual bool IsInteractable() {
            if (!m_Interactable) {
                return false;
            }
            // Walks the parents on every call and reads one CanvasGroup per transform; Unity
            // caches this result when canvas groups change and reads every group on each
            // transform.
            for (Transform t = transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null) {
                    if (!group.enabled) {
                        continue;
                    }
                    if (!group.interactable) {
                        return false;
                    }
                    if (group.ignoreParentGroups) {
                        break;
                    }
                }
            }
            return true;
        }

        internal override void OnBehaviourEnabled() {
            _selectables.Add(this);
        }

        internal override void OnBehaviourDisabled() {
            _selectables.Remove(this);
            _isPointerDown = false;
            _isPointerInside = false;
            _hasSelection = false;
            base.OnBehaviourDisabled();
        }

        public virtual void Select() {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting) {
                return;
            }
            system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) {
            _hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData) {
            _hasSelection = false;
        }
    }
}
