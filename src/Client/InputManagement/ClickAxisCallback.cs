using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Calls its handler once with the direction (-1 or 1) each time the axis leaves zero, like a
    /// pair of buttons.
    /// </summary>
    public class ClickAxisCallback : IInputCallback
    {
        private readonly Action<int> _callback;

        public ClickAxisCallback(ActionReference action, Action<int> callback)
        {
            Action = action;
            _callback = callback;
        }

        public ActionReference Action { get; }

        public object Owner => _callback?.Target;

        public void Process(bool wasHeld, bool isHeld, Vector2 value, Vector2 previousValue)
        {
            int direction = Math.Sign(value.x);
            int previousDirection = Math.Sign(previousValue.x);
            if (direction != 0 && direction != previousDirection)
            {
                _callback?.Invoke(direction);
            }
        }
    }
}
