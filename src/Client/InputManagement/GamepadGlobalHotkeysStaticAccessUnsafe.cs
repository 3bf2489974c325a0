/*
 * Keeps one shared gamepad hotkey state in a static field; because the setter swaps null for a
 * fresh default state, Current is never null.
 */
namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>Static access to the gamepad's global hotkey state.</summary>
    public static class GamepadGlobalHotkeysStaticAccessUnsafe
    {
        private static GamepadGlobalHotkeys _current = new GamepadGlobalHotkeys();

        public static GamepadGlobalHotkeys Current
        {
            get => _current;
            set => _current = value ?? new GamepadGlobalHotkeys();
        }
    }
}
