using System.Collections.Generic;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Static access to the running input manager for objects the container does not create, and
    /// the list of handlers told when the controls change.
    /// </summary>
    public static class InputManagerStaticAccessUnsafe
    {
        private static readonly List<IControlChangeHandler> _handlers = new List<IControlChangeHandler>();
        private static IInputManager _current;

        public static IInputManager Current
        {
            get => _current;
            set
            {
                _current = value;
                if (value != null)
                {
                    NotifyControlsChanged(value);
                }
            }
        }

        /// <summary>
        /// Adds the handler; at startup it is told the current controls at once (when an input
        /// manager runs).
        /// </summary>
        public static void RegisterControlChangeHandler(IControlChangeHandler handler, bool isStartup = false)
        {
            if (handler == null || _handlers.Contains(handler))
            {
                return;
            }
            _handlers.Add(handler);
            if (isStartup && _current != null)
            {
                handler.OnControlsChanged(_current);
            }
        }

        public static bool TryUnregisterControlChangeHandler(IControlChangeHandler handler)
        {
            return _handlers.Remove(handler);
        }

        public static void NotifyControlsChanged(IInputManager inputManager)
        {
            foreach (var handler in _handlers.ToArray())
            {
                handler.OnControlsChanged(inputManager);
            }
        }
    }
}
