// Stand-in for the game engine's UnityEngine API: logger interface (only named by an alias in the project).
using System;

namespace UnityEngine {
    public interface ILogger {
        void Log(object message);

        void LogException(Exception exception);
    }
}
