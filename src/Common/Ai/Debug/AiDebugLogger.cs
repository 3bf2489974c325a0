using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Debug
{
    /// <summary>
    /// Keeps a global, in-memory list of timestamped AI debug messages and notifies one shared
    /// callback after each message is added. The list is capped at 512 entries.
    /// </summary>
    public static class AiDebugLogger
    {
        private const int MAX_MESSAGES = 512;
        public static List<LogMessage> LogMessages = new List<LogMessage>();
        public static Action OnLogMessage = null;

        public struct LogMessage
        {
            public DateTime Timestamp { get; private set; }
            public string Message { get; private set; }

            public LogMessage(DateTime timestamp, string message)
            {
                Timestamp = timestamp;
                Message = message;
            }
        }

        public static void Log(string message)
        {
            // When the list is full, the oldest entry is dropped before the new one is added, so
            // the count never goes above MAX_MESSAGES.
            if (LogMessages.Count >= MAX_MESSAGES)
            {
                LogMessages.RemoveAt(0);
            }

            LogMessages.Add(new LogMessage(DateTime.Now, message));
            OnLogMessage.SafeInvoke();
        }

        /// <summary>
        /// Logs the given message, or the option's type name when the message is empty, together
        /// with the option's score and rank. A null option logs a fixed message instead.
        /// </summary>
        public static void LogExecution(IAiOption<IDecisionInput> option, string message = "")
        {
            if (option == null)
            {
                Log("AI tried to execute a null option");
                return;
            }

            if (string.IsNullOrEmpty(message))
            {
                Log($"{option.GetType().Name} (Score:{option.Score}, Rank:{option.Rank})");
            }
            else
            {
                Log($"{message} (Score:{option.Score}, Rank:{option.Rank})");
            }
        }

        public static void ClearLog()
        {
            // Clearing the list does not invoke OnLogMessage.
            LogMessages.Clear();
        }
    }
}
