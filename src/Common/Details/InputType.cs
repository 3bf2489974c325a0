/*
 * Describes an input as an optional mouse button plus an optional action reference. The public
 * constructors take either both parts or only an action. The named static instances use the
 * private constructor so they can also carry a display name. HasInput is true when either part is
 * set, and ToString uses the stored name first.
 */
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// The input a details panel label tells the player to use: a mouse button, a gamepad action,
    /// or both. The default value is NoInput (no icon).
    /// </summary>
    public readonly struct InputType
    {
        /// <summary>
        /// The default value leaves both parts null, so HasInput is false and ToString returns
        /// "NoInput".
        /// </summary>
        public static readonly InputType NoInput = default;
        public static readonly InputType LeftMouseClick = new InputType(MouseButton.Left, null, nameof(LeftMouseClick));
        public static readonly InputType RightMouseClick = new InputType(MouseButton.Right, null, nameof(RightMouseClick));
        /// <summary>
        /// This has the same mouse button as LeftMouseClick and no action, so only its name sets it
        /// apart.
        /// </summary>
        public static readonly InputType LeftMouseClickOrConfirm = new InputType(MouseButton.Left, null, nameof(LeftMouseClickOrConfirm));
        public static readonly InputType LeftMouseClickOrSelect = new InputType(MouseButton.Left, null, nameof(LeftMouseClickOrSelect));
        public static readonly InputType RightMouseClickOrCursorConfirm = new InputType(MouseButton.Right, null, nameof(RightMouseClickOrCursorConfirm));

        public readonly MouseButton? Mouse;
        public readonly ActionReference? Action;
        private readonly string _name;

        public InputType(MouseButton mouseButton, ActionReference action)
            : this(mouseButton, action, null)
        {
        }

        public InputType(ActionReference action)
            : this(null, action, null)
        {
        }

        private InputType(MouseButton? mouseButton, ActionReference? action, string name)
        {
            Mouse = mouseButton;
            Action = action;
            _name = name;
        }

        public bool HasInput => Mouse.HasValue || Action.HasValue;

        public override string ToString()
        {
            if (_name != null)
            {
                return _name;
            }
            // A null part prints as empty text. For example, an action-only input with no name
            // prints "/" followed by the action's text.
            return HasInput ? $"{Mouse}/{Action}" : nameof(NoInput);
        }
    }
}
