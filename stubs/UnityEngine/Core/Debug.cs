// Stand-in for the game engine's UnityEngine API: logging to the console.
using System;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) => Write("Log", message, null);
        public static void Log(object message, Object context) => Write("Log", message, context);
        public static void LogWarning(object message) => Write("Warning", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning", message, context);
        public static void LogError(object message) => Write("Error", message, null);
        public static void LogError(object message, Object context) => Write("Error", message, context);
        public static void LogException(Exception exception) => Write("Exception", exception, null);
        public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args), null);

        private static void Write(string level, object message, Object context) {
            string text = message == null ? "Null" : message.ToString();
            // Unity uses the context only to highlight that object in the editor; here its name is
            // added to the text of the line.
            string line = context != null ? "[" + level + "] " + text + " (" + context.name + ")" : "[" + level + "] " + text;
            if (level == "Log") {
                Console.Out.WriteLine(line);
            } else {
                Console.Error.WriteLine(line);
            }
        }
    }
}
