/*
 * Names the buttons that ScreenInput maps to its Primary, Secondary and Tertiary pointers.
 */
namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>A mouse button.</summary>
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
    }
}
