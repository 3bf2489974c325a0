// Stand-in for the game engine's input-system API: the mouse device (position and scroll fed by the host).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    public class Mouse {
        public static Mouse current { get; set; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();

        public Vector2Control scroll { get; } = new Vector2Control();
    }
}
