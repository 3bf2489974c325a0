namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>Told when the controls (input mode or gamepad) change.</summary>
    public interface IControlChangeHandler
    {
        void OnControlsChanged(IInputManager inputManager);
    }
}
