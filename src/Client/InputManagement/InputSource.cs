/*
 * Holds a settable snapshot of input state: held actions, axis and stick values, pointer buttons,
 * pointer position and flags, and the device mode. The input manager reads it each tick. Nothing
 * here reads hardware; the host or a test sets the state through the Set methods and the
 * properties. A static shared instance is used when no source is injected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Where the input manager reads input; the host (or a test) sets it.
    /// </summary>
    public class InputSource
    {
        /// <summary>
        /// The shared default instance that InputManager falls back to, creating a new one if it
        /// was set to null.
        /// </summary>
        public static InputSource Current { get; set; } = new InputSource();

        private readonly HashSet<ActionReference> _held = new HashSet<ActionReference>();
        private readonly Dictionary<ActionReference, Vector2> _values = new Dictionary<ActionReference, Vector2>();
        private readonly Dictionary<ActionReference, string> _buttonNames = new Dictionary<ActionReference, string>();
        private readonly HashSet<MouseButton> _pointerDown = new HashSet<MouseButton>();

        public InputMode InputMode { get; set; } = InputMode.KeyboardAndMouse;
        public GamepadType GamepadType { get; set; } = GamepadType.None;
        public bool ShiftHeld { get; set; }
        public bool OSFunctionHeld { get; set; }
        public Vector2 PointerPosition { get; set; }
        public bool PointerOverUI { get; set; }
        public bool PointerOverGameWindow { get; set; } = true;

        public void SetHeld(ActionReference action, bool held)
        {
            if (held)
            {
                _held.Add(action);
            }
            else
            {
                _held.Remove(action);
            }
        }

        public bool IsHeld(ActionReference action) => _held.Contains(action);

        /// <summary>Sets an axis (x only) or a stick value of an action.</summary>
        public void SetValue(ActionReference action, Vector2 value) => _values[action] = value;

        /// <summary>
        /// Stores an axis as a vector with y set to zero, so it reads back through GetValue just
        /// like a stick.
        /// </summary>
        public void SetAxis(ActionReference action, float value) => _values[action] = new Vector2(value, 0f);

        /// <summary>
        /// Actions never set read as zero.
        /// </summary>
        public Vector2 GetValue(ActionReference action) => _values.TryGetValue(action, out var value) ? value : Vector2.zero;

        public void SetPointerDown(MouseButton button, bool down)
        {
            if (down)
            {
                _pointerDown.Add(button);
            }
            else
            {
                _pointerDown.Remove(button);
            }
        }

        public bool IsPointerDown(MouseButton button) => _pointerDown.Contains(button);

        /// <summary>
        /// Returns a stored name if there is one. Otherwise it returns the text after the last
        /// slash of the identifier, the whole identifier if it has no slash, or an empty string for
        /// a null identifier.
        /// </summary>
        public string GetButtonName(ActionReference action)
        {
            if (_buttonNames.TryGetValue(action, out var name))
            {
                return name;
            }
            string identifier = action.Identifier ?? string.Empty;
            int slash = identifier.LastIndexOf('/');
            return slash >= 0 ? identifier.Substring(slash + 1) : identifier;
        }
    }
}
