namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Told whenever the font manifest in use changes.
    /// </summary>
    public interface IFontManifestChangeHandler
    {
        void OnFontManifestChanged(IFontManifest newManifest);
    }
}
