namespace SongsOfConquest.Server.Adventure.Map
{
    /// <summary>
    /// The sources a map can be loaded from.
    /// </summary>
    public enum MapProviderType
    {
        Internal,
        Local,
        Random,
        LocalDownloaded
    }
}
