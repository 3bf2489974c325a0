// Stand-in for the game engine's input-system API: button, key and 2D vector controls.
namespace UnityEngine.InputSystem.Controls {
    public class ButtonControl : InputControl<float> {
        public bool isPressed => ReadValue() >= 0.5f;
    }

    public sealed class KeyControl : ButtonControl {
    }

    public sealed class Vector2Control : InputControl<Vector2> {
    }
}
