/*
 * Shows the target object only while the current input mode is included in the configured mask. It
 * re-evaluates on each control change and unregisters when destroyed.
 */
using SongsOfConquest.Client.InputManagement;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Deactivate a gameobject depending on the current input mode
    /// </summary>
    public class ActivateForInputMode : MonoBehaviour, IControlChangeHandler
    {
        [SerializeField, Tooltip("Only activate when selected for the selected InputModes")]
        private InputModeMask _activateSelectedFor = InputModeMask.Keyboard;

        [SerializeField] private GameObject _gameObject;

        private void Start()
        {
            // Without an assigned target, the component toggles its own GameObject.
            if (_gameObject == null)
            {
                _gameObject = this.gameObject;
            }

            InputManagerStaticAccessUnsafe.RegisterControlChangeHandler(this, true);
        }

        private void OnDestroy()
        {
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);
        }

        public void OnControlsChanged(IInputManager inputManager)
        {
            // The current mode is turned into a mask bit and tested against the configured mask,
            // so any overlapping bit activates the target.
            var currentMask = inputManager.CurrentInputMode.AsMask();
            _gameObject.SetActive((currentMask & _activateSelectedFor) != 0);
        }
    }
}
