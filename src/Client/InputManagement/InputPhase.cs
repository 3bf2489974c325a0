namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// When a callback fires: when its action starts (is pressed), is performed (pressed, or an
    /// axis moved), or is cancelled (released). OnButtonDown fires on the press like started.
    /// </summary>
    public enum InputPhase
    {
        started,
        performed,
        canceled,
        OnButtonDown,
        OnButtonUp,
    }
}
