namespace SongsOfConquest.Client.Settings
{
    /// <summary>Size of the user interface: Large enlarges the interface, TooLarge also the font.</summary>
    public enum UISize
    {
        Normal,
        Large,
        TooLarge,
    }
}
