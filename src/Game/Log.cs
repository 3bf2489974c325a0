using UnityEngine;

namespace SongsOfConquest
{
    /// <summary>The game's log: info, warnings and errors go to the engine log.</summary>
    public static class Log
    {
        public static void Info(string message) => Debug.Log(message);

        public static void Warning(string message) => Debug.LogWarning(message);
    }
}
