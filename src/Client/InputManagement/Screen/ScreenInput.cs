/*
 * Feeds one ScreenPointer per mouse button from the input source each frame: left to Primary,
 * right to Secondary, middle to Tertiary. All three get the same position and over-UI flags and
 * differ only in which button's down state they receive.
 */
namespace SongsOfConquest.Client.InputManagement.Screen
{
    /// <summary>The three pointer buttons, fed by the input manager from its source.</summary>
    public class ScreenInput : IScreenInput
    {
        private readonly ScreenPointer _primary = new ScreenPointer();
        private readonly ScreenPointer _secondary = new ScreenPointer();
        private readonly ScreenPointer _tertiary = new ScreenPointer();

        public IScreenPointer Primary => _primary;
        public IScreenPointer Secondary => _secondary;
        public IScreenPointer Tertiary => _tertiary;

        /// <summary>
        /// InputManager calls this once a tick with unscaled time, so hold timing ignores the time
        /// scale.
        /// </summary>
        public void Update(InputSource source, float time)
        {
            _primary.Update(source.PointerPosition, source.IsPointerDown(MouseButton.Left), source.PointerOverUI, source.PointerOverGameWindow, time);
            _secondary.Update(source.PointerPosition, source.IsPointerDown(MouseButton.Right), source.PointerOverUI, source.PointerOverGameWindow, time);
            _tertiary.Update(source.PointerPosition, source.IsPointerDown(MouseButton.Middle), source.PointerOverUI, source.PointerOverGameWindow, time);
        }
    }
}
