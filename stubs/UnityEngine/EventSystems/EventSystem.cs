// Stand-in for the game engine's UnityEngine API: tracks the selected UI object and the pointer's UI hits.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public class EventSystem : UIBehaviour {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;
        private readonly List<RaycastResult> _pointerHits = new List<RaycastResult>();

        public static EventSystem current {
            get => _systems.Count > 0 ? _systems[0] : null;
            set {
                int index = _systems.IndexOf(value);
                if (index > 0) {
                    _systems.RemoveAt(index);
                    _systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject => _selected != null ? _selected : null;

        public bool alreadySelecting => _selecting;

        internal override void OnBehaviourEnabled() {
            _systems.Add(this);
        }

        internal override void OnBehaviourDisabled() {
            _systems.Remove(this);
            base.OnBehaviourDisabled();
        }

        public void SetSelectedGameObject(GameObject selected) {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (_selecting) {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            try {
                if (selected == _selected) {
                    return;
                }
                GameObject previous = _selected;
                _selected = selected;
                if (previous != null) {
                    // _selected already holds the new object while OnDeselect runs. In Unity,
                    // currentSelectedGameObject still returns the previous object during deselect.
                    foreach (IDeselectHandler handler in previous.GetComponents<IDeselectHandler>()) {
                        handler.OnDeselect(pointer);
                    }
                }
                if (selected != null) {
                    foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>()) {
                        handler.OnSelect(pointer);
                    }
                }
            } finally {
                _selecting = false;
            }
        }

        /// <summary>
        /// _pointerHits is never filled in this stub, so this returns false and RaycastAll yields
        /// nothing, whatever eventData holds.
        /// </summary>
        public bool IsPointerOverGameObject() => _pointerHits.Count > 0;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            foreach (RaycastResult hit in _pointerHits) {
                if (hit.gameObject != null && hit.gameObject.activeInHierarchy) {
                    raycastResults.Add(hit);
                }
            }
        }
    }
}
