namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The fonts in use: their size setting and the colour of each named text colour.
    /// </summary>
    public interface IFontManifest
    {
        FontManifestSize GetSize();
    }
}
