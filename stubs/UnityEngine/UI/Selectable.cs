// Stand-in for the game engine's UnityEngine API: a UI element that can be selected, hovered, pressed and navigated.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
        protected enum SelectionState {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4
        }

        // Lets another component decide where navigation goes; returning false falls back to normal navigation.
        public delegate bool NavigationOverride(MoveDirection move, ref Selectable found);

        private static readonly List<Selectable> _selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private bool m_Interactable = true;

        private bool _isPointerInside;
        private bool _isPointerDown;
        private bool _hasSelection;

        public NavigationOverride overrideOnNavigate { get; set; }

        // Automatic navigation only moves between selectables of the same group.
        public int navigationGroup { get; set; }

        // When set, the visual state is forced to this SelectionState value (e.g. 2 = pressed).
        public int? forceSelectionState { get; set; }

        public Navigation navigation {
            get => m_Navigation;
            set => m_Navigation = value;
        }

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
            set {
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        protected SelectionState currentSelectionState {
            get {
                if (forceSelectionState.HasValue) {
                    return (SelectionState)forceSelectionState.Value;
                }
                if (!IsInteractable()) {
                    return SelectionState.Disabled;
                }
                if (_isPointerDown) {
                    return SelectionState.Pressed;
                }
                if (_hasSelection) {
                    return SelectionState.Selected;
                }
                return _isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        protected bool IsHighlighted() => _isPointerInside && !_isPointerDown && IsInteractable();

        protected bool IsPressed() => _isPointerDown && IsInteractable();

        public virtual bool IsInteractable() {
            if (!m_Interactable) {
                return false;
            }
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

        public virtual Selectable FindSelectableOnLeft() =>
            (m_Navigation.mode & Navigation.Mode.Explicit) != 0 ? m_Navigation.selectOnLeft :
            (m_Navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(Vector3.left) : null;

        public virtual Selectable FindSelectableOnRight() =>
            (m_Navigation.mode & Navigation.Mode.Explicit) != 0 ? m_Navigation.selectOnRight :
            (m_Navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(Vector3.right) : null;

        public virtual Selectable FindSelectableOnUp() =>
            (m_Navigation.mode & Navigation.Mode.Explicit) != 0 ? m_Navigation.selectOnUp :
            (m_Navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(Vector3.up) : null;

        public virtual Selectable FindSelectableOnDown() =>
            (m_Navigation.mode & Navigation.Mode.Explicit) != 0 ? m_Navigation.selectOnDown :
            (m_Navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(Vector3.down) : null;

        // Picks the interactable selectable that lies most directly in 'dir' and closest, as the engine does.
        public Selectable FindSelectable(Vector3 dir) {
            dir = dir.normalized;
            Vector3 origin = transform.position;
            float best = float.NegativeInfinity;
            Selectable result = null;
            foreach (Selectable s in _selectables) {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None || s.navigationGroup != navigationGroup) {
                    continue;
                }
                Vector3 vec = s.transform.position - origin;
                float dot = Vector3.Dot(dir, vec);
                if (dot <= 0f) {
                    continue;
                }
                float score = dot / vec.sqrMagnitude;
                if (score > best) {
                    best = score;
                    result = s;
                }
            }
            return result;
        }

        public virtual void OnMove(AxisEventData eventData) {
            Selectable found = null;
            if (overrideOnNavigate != null && overrideOnNavigate(eventData.moveDir, ref found)) {
                Navigate(eventData, found);
                return;
            }
            switch (eventData.moveDir) {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable target) {
            if (target != null && target.IsActive()) {
                eventData.selectedObject = target.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            _isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            _isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) {
            _isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData) {
            _isPointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData) {
            _hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData) {
            _hasSelection = false;
        }
    }
}
