namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// The kind of device the player uses now. Callers name the same two modes in several ways;
    /// Destination is the gamepad's mode of choosing a destination on the map.
    /// </summary>
    public enum InputMode
    {
        KeyboardAndMouse = 0,
        MouseAndKeyboard = KeyboardAndMouse,
        MouseKeyboard = KeyboardAndMouse,
        KeyboardMouse = KeyboardAndMouse,
        Keyboard = KeyboardAndMouse,
        Gamepad = 1,
        Controller = Gamepad,
        Inputpad = Gamepad,
        Destination = 2,
    }
}
