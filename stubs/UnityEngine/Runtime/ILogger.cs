// Stand-in for the game engine's UnityEngine API: logger interface behind Debug.unityLogger.
using System;

namespace UnityEngine {
    public interface ILogger {
        bool logEnabled { get; set; }

        LogType filterLogType { get; set; }

        void Log(object message);

        void Log(LogType logType, object message);

        void LogWarning(string tag, object message);

        void LogError(string tag, object message);

        void LogException(Exception exception);
    }

    internal sealed class ConsoleLogger : ILogger {
        public bool logEnabled { get; set; } = true;

        public LogType filterLogType { get; set; } = LogType.Log;

        public void Log(object message) => Log(LogType.Log, message);

        public void Log(LogType logType, object message) {
            if (!logEnabled) {
                return;
            }
            switch (logType) {
                case LogType.Warning:
                    Debug.LogWarning(message);
                    break;
                case LogType.Error:
                case LogType.Assert:
                    Debug.LogError(message);
                    break;
                default:
                    Debug.Log(message);
                    break;
            }
        }

        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + message);

        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + message);

        public void LogException(Exception exception) => Debug.LogException(exception);
    }
}
