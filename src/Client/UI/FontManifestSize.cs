namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The font size setting of the UI.
    /// </summary>
    public enum FontManifestSize
    {
        Default = 0,
        Normal = 1,
        Medium = 2,
        Large = 3,
    }
}
