// Stand-in for the game engine's UnityEngine API: keeps at most one toggle of a group on.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class ToggleGroup : UIBehaviour {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle) {
            if (!_toggles.Contains(toggle)) {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle) {
            _toggles.Remove(toggle);
        }

        /// <summary>
        /// Unity throws ArgumentException when the toggle isn't registered in the group; this stub
        /// skips that check.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback) {
            foreach (Toggle other in _toggles.ToArray()) {
                if (other == toggle) {
                    continue;
                }
                if (sendCallback) {
                    other.isOn = false;
                } else {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);
    }
}
