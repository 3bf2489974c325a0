namespace SongsOfConquest
{
    /// <summary>Writes messages to the game's log, optionally tagged with where they matter.</summary>
    public interface ILog
    {
        void Info(string message, LogCategory category = LogCategory.Local);
        void Warning(string message, LogCategory category = LogCategory.Local);
        void Error(string message, LogCategory category = LogCategory.Local);
    }
}
