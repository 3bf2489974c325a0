/*
 * Turns each InputMode into a bit so that sets of modes can be stored and tested. Each mask value
 * is 1 shifted left by its mode's number.
 */
using System;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// A set of input modes, one bit per mode.
    /// </summary>
    [Flags]
    public enum InputModeMask
    {
        None = 0,
        Keyboard = 1 << (int)InputMode.KeyboardAndMouse,
        Gamepad = 1 << (int)InputMode.Gamepad,
        Destination = 1 << (int)InputMode.Destination,
    }

    public static class InputModeMaskExtensions
    {
        /// <summary>
        /// Example: Destination (2) gives 1 &lt;&lt; 2 = 4; alias names share one bit because they
        /// share one value.
        /// </summary>
        public static InputModeMask AsMask(this InputMode mode) => (InputModeMask)(1 << (int)mode);

        public static bool Contains(this InputModeMask mask, InputMode mode) => (mask & mode.AsMask()) != 0;
    }
}
