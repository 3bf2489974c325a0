/*
 * Routes each message to the Unity console by severity: Info, Warning and Error call Debug.Log,
 * LogWarning and LogError with the same category-prefixed text.
 */
namespace SongsOfConquest
{
    /// <summary>Log written through the engine's Debug log, prefixed with the message's category.</summary>
    public class UnityLog : ILog
    {
        public void Info(string message, LogCategory category = LogCategory.Local)
        {
            UnityEngine.Debug.Log(Format(message, category));
        }

        public void Warning(string message, LogCategory category = LogCategory.Local)
        {
            UnityEngine.Debug.LogWarning(Format(message, category));
        }

        public void Error(string message, LogCategory category = LogCategory.Local)
        {
            UnityEngine.Debug.LogError(Format(message, category));
        }

        private static string Format(string message, LogCategory category)
        {
            // Interpolating the enum writes its name, so Warning("low gold") with the default
            // category prints "[Local] low gold".
            return $"[{category}] {message}";
        }
    }
}
