// Stand-in for the game engine's UnityEngine API: a component that can be enabled or disabled.
using UnityEngine.Internal;

namespace UnityEngine {
    public class Behaviour : Component {
        private bool _enabled = true;
        internal bool _awakeCalled;
        internal bool _enabledCallbackActive;

        public bool enabled {
            get => _enabled;
            set {
                if (_enabled == value) {
                    return;
                }
                _enabled = value;
                if ((object)gameObject != null && gameObject.activeInHierarchy) {
                    UpdateEnabledState(value);
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && (object)gameObject != null && gameObject.activeInHierarchy && !_destroyed;

        internal override void OnActivationChanged(bool active) {
            if (active) {
                if (!_awakeCalled) {
                    _awakeCalled = true;
                    MessageDispatcher.Send(this, "Awake");
                }
                if (_enabled) {
                    UpdateEnabledState(true);
                }
            } else if (_enabledCallbackActive) {
                UpdateEnabledState(false);
            }
        }

        private void UpdateEnabledState(bool enable) {
            if (enable) {
                if (!_awakeCalled) {
                    _awakeCalled = true;
                    MessageDispatcher.Send(this, "Awake");
                }
                if (_enabledCallbackActive) {
                    return;
                }
                _enabledCallbackActive = true;
                OnBehaviourEnabled();
                MessageDispatcher.Send(this, "OnEnable");
            } else {
                if (!_enabledCallbackActive) {
                    return;
                }
                _enabledCallbackActive = false;
                MessageDispatcher.Send(this, "OnDisable");
                OnBehaviourDisabled();
            }
        }

        internal virtual void OnBehaviourEnabled() {
        }

        internal virtual void OnBehaviourDisabled() {
        }

        internal override void OnBeforeDestroy() {
            if (_awakeCalled) {
                MessageDispatcher.Send(this, "OnDestroy");
            }
        }
    }
}
