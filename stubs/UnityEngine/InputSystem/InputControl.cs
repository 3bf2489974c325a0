// Stand-in for the game engine's input-system API: a control whose value the host feeds through SetValue.
namespace UnityEngine.InputSystem {
    public abstract class InputControl<TValue> where TValue : struct {
        private TValue _value;

        public TValue ReadValue() => _value;

        // Host side: set the current value of this control.
        public void SetValue(TValue newValue) {
            _value = newValue;
        }
    }
}
