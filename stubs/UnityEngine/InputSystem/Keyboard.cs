// Stand-in for the game engine's input-system API: the keyboard device (keys report not pressed until the host feeds them).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    public class Keyboard {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl leftAltKey { get; } = new KeyControl();
    }
}
