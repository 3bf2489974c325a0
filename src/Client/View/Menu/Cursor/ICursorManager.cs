/*
 * Sets or clears the cursor and reports the current CursorType.
 */
namespace SongsOfConquest.Client.View.Menu.Cursor
{
    public interface ICursorManager
    {
        CursorType CurrentType { get; }
        void SetCursor(CursorType type);
        void ClearCursor();
    }

}
