namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// The gamepad's global hotkey state: whether the expanded tooltips are toggled on.
    /// </summary>
    public class GamepadGlobalHotkeys
    {
        public bool ExpandedTooltipsActive { get; set; }
    }
}
