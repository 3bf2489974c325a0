namespace SongsOfConquest
{
    /// <summary>Which side a log message concerns.</summary>
    public enum LogCategory
    {
        Local,
        Adventure,
        ClientAndServer,
    }
}
