namespace SongsOfConquest.Client.Settings
{
    /// <summary>How much the frame rate is lowered while the game is idle, to save power.</summary>
    public enum EnergySaveType
    {
        Off,
        Aggressive,
    }
}
