namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>The family of the connected gamepad.</summary>
    public enum GamepadType
    {
        None,
        JoyCon,
    }
}
