// Stand-in for the game engine's input-system API: the keyboard device (keys report not pressed until the host feeds them).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    public class Keyboard {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl leftAltKey { get; } = new KeyControl();

        public KeyControl rightAltKey { get; } = new KeyControl();

        public KeyControl leftShiftKey { get; } = new KeyControl();

        public KeyControl leftCtrlKey { get; } = new KeyControl();

        public KeyControl escapeKey { get; } = new KeyControl();

        public KeyControl enterKey { get; } = new KeyControl();

        public KeyControl spaceKey { get; } = new KeyControl();
    }
}
