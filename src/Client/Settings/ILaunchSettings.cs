namespace SongsOfConquest.Client.Settings
{
    /// <summary>
    /// Options given when the game is started.
    /// </summary>
    public interface ILaunchSettings
    {
        /// <summary>
        /// Whether the server AI reports its decisions to the data store at ElastisearchHost.
        /// </summary>
        bool EnableAiDataDump { get; }

        string ElastisearchHost { get; }
    }
}
