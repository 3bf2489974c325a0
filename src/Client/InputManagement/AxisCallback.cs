/*
 * Passes the x part of an input action's value to a float handler on each Process call where it is
 * not near zero; the held flags, y and previous value are ignored.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>Calls its handler with the axis value every frame the axis is off zero.</summary>
    public class AxisCallback : IInputCallback
    {
        private readonly Action<float> _callback;

        public AxisCallback(ActionReference action, Action<float> callback)
        {
            Action = action;
            _callback = callback;
        }

        public ActionReference Action { get; }

        /// <summary>
        /// The handler delegate's target object, or null for a static method or a null handler.
        /// </summary>
        public object Owner => _callback?.Target;

        public void Process(bool wasHeld, bool isHeld, Vector2 value, Vector2 previousValue)
        {
            if (!Mathf.Approximately(value.x, 0f))
            {
                _callback?.Invoke(value.x);
            }
        }
    }
}
