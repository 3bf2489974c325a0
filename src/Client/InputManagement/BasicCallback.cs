/*
 * Wraps a plain handler as an input callback that fires on the frame its action's held state
 * changes in the chosen direction. The input manager passes last frame's and this frame's held
 * flags to Process on each tick.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Calls its handler when its button is pressed (started, performed, OnButtonDown) or
    /// released (canceled, OnButtonUp).
    /// </summary>
    public class BasicCallback : IInputCallback
    {
        private readonly Action _callback;
        private readonly InputPhase _phase;

        public BasicCallback(ActionReference action, Action callback, InputPhase phase = InputPhase.performed)
        {
            Action = action;
            _callback = callback;
            _phase = phase;
        }

        public ActionReference Action { get; }

        public object Owner => _callback?.Target;

        public void Process(bool wasHeld, bool isHeld, Vector2 value, Vector2 previousValue)
        {
            bool pressed = isHeld && !wasHeld;
            bool released = !isHeld && wasHeld;
            // Only canceled and OnButtonUp fire on release; started, performed and OnButtonDown
            // all fire on the press. A value change with no press never fires.
            bool fire = _phase == InputPhase.canceled || _phase == InputPhase.OnButtonUp ? released : pressed;
            if (fire)
            {
                _callback?.Invoke();
            }
        }
    }
}
